/*
 * Holds the four error texts that the sign-up page binds to. Each setter raises PropertyChanged
 * only when the text really changes, so the bound fields redraw only on a difference. Clear is
 * called before each attempt and resets all four texts to empty. The page is passed through to
 * BaseViewModel.
 */
namespace MelneRiaApp
{
    using System.Windows.Controls;

    /// <summary>
    /// The error texts shown under the sign-up fields.
    /// </summary>
    public class SignUpViewModel : BaseViewModel
    {
        /// <summary>
        /// The fields start as null, not empty, until Clear or a setter assigns them.
        /// </summary>
        private string _userNameError;
        private string _emailError;
        private string _passwordError1;
        private string _passwordError2;

        public SignUpViewModel(Page page)
            : base(page)
        {
        }

        /// <summary>
        /// Empties all four error texts before a new attempt.
        /// </summary>
        public void Clear()
        {
            // Going from null to string.Empty counts as a change, so the first Clear raises a
            // notification for each of the four properties.
            this.UserNameError = string.Empty;
            this.EmailError = string.Empty;
            this.PasswordError1 = string.Empty;
            this.PasswordError2 = string.Empty;
        }

        /// <summary>
        /// Also shows network errors, which have no field of their own.
        /// </summary>
        public string UserNameError
        {
            get
            {
                return this._userNameError;
            }
            set
            {
                // String != compares contents, so assigning an equal text, even as a different
                // instance, raises no notification.
                if (value != _userNameError)
                {
                    this._userNameError = value;
                    this.NotifyPropertyChanged("UserNameError");
                }
            }
        }

        public string EmailError
        {
            get
            {
                return this._emailError;
            }
            set
            {
                if (value != _emailError)
                {
                    this._emailError = value;
                    this.NotifyPropertyChanged("EmailError");
                }
            }
        }

        /// <summary>
        /// PasswordError1 and PasswordError2 are separate texts, each with its own notification
        /// name, which must match the property name for bindings to update.
        /// </summary>
        public string PasswordError1
        {
            get
            {
                return this._passwordError1;
            }
            set
            {
                if (value != _passwordError1)
                {
                    this._passwordError1 = value;
                    this.NotifyPropertyChanged("PasswordError1");
                }
            }
        }

        public string PasswordError2
        {
            get
            {
                return this._passwordError2;
            }
            set
            {
                if (value != _passwordError2)
                {
                    this._passwordError2 = value;
                    this.NotifyPropertyChanged("PasswordError2");
                }
            }
        }
    }
}
