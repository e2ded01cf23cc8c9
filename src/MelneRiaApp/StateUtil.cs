/*
 * Saves and restores one visible property for each kind of control, using a PreserveState and
 * RestoreState overload pair. All entries share one dictionary: keys are made by GetKey and values
 * are read back by GetValue. For that reason both halves of a pair must use the same property-name
 * string, and the control must have the same Name when it is saved and when it is restored. The
 * caller passes the value that RestoreState uses when nothing was stored, which on a first visit
 * is usually the page's initial value.
 */
namespace MelneRiaApp
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// Keeps what the user sees in a control in the page's State, so a page recreated after
    /// tombstoning shows it again. Each value is stored under the control's name and the
    /// property's name; RestoreState puts the stored value back, or the given value when nothing
    /// was stored.
    /// </summary>
    public static class StateUtil
    {
        #region TextBox, PasswordBox, TextBlock

        public static void PreserveState(IDictionary<string, object> state, TextBox textBox)
        {
            // The key carries no control type, so a TextBox and a TextBlock with the same Name
            // would share the "Name.Text" entry.
            state[GetKey(textBox, "Text")] = textBox.Text;
        }

        public static void RestoreState(IDictionary<string, object> state, TextBox textBox, string text)
        {
            textBox.Text = GetValue(state, textBox, "Text", text);
        }

        public static void PreserveState(IDictionary<string, object> state, PasswordBox passwordBox)
        {
            // Uses the key "Name.Password", which is separate from the Text keys.
            state[GetKey(passwordBox, "Password")] = passwordBox.Password;
        }

        public static void RestoreState(IDictionary<string, object> state, PasswordBox passwordBox, string password)
        {
            passwordBox.Password = GetValue(state, passwordBox, "Password", password);
        }

        public static void PreserveState(IDictionary<string, object> state, TextBlock textBlock)
        {
            state[GetKey(textBlock, "Text")] = textBlock.Text;
        }

        public static void RestoreState(IDictionary<string, object> state, TextBlock textBlock, string text)
        {
            textBlock.Text = GetValue(state, textBlock, "Text", text);
        }

        #endregion

        #region ScrollViewer

        public static void PreserveState(IDictionary<string, object> state, ScrollViewer scrollViewer)
        {
            // The offset is stored as a double, and RestoreState unboxes it as one, so the two
            // must stay the same type.
            state[GetKey(scrollViewer, "VerticalOffset")] = scrollViewer.VerticalOffset;
        }

        /// <summary>
        /// Scrolls back to the stored offset; without one the scroll position is left alone.
        /// </summary>
        public static void RestoreState(IDictionary<string, object> state, ScrollViewer scrollViewer)
        {
            object offset;
            // With no stored offset the call does nothing, because a default offset would override
            // the viewer's own position.
            if (state.TryGetValue(GetKey(scrollViewer, "VerticalOffset"), out offset))
            {
                scrollViewer.ScrollToVerticalOffset((double)offset);
            }
        }

        #endregion

        #region ListBox, Pivot, ListPicker

        public static void PreserveState(IDictionary<string, object> state, ListBox listBox)
        {
            // The index is stored even when it is -1 (no selection), and that -1 is restored as it
            // is.
            state[GetKey(listBox, "SelectedIndex")] = listBox.SelectedIndex;
        }

        /// <summary>
        /// Restore after the list's items are in place: the index names a position, so the same
        /// index over different items selects a different row.
        /// </summary>
        public static void RestoreState(IDictionary<string, object> state, ListBox listBox, int selectedIndex)
        {
            listBox.SelectedIndex = GetValue(state, listBox, "SelectedIndex", selectedIndex);
        }

        public static void PreserveState(IDictionary<string, object> state, Pivot pivot)
        {
            state[GetKey(pivot, "SelectedIndex")] = pivot.SelectedIndex;
        }

        public static void RestoreState(IDictionary<string, object> state, Pivot pivot, int selectedIndex)
        {
            pivot.SelectedIndex = GetValue(state, pivot, "SelectedIndex", selectedIndex);
        }

        /// <summary>
        /// Inside MelneRiaApp, the name ListPicker finds the app's own subclass before the toolkit
        /// type imported by the using directive. These overloads therefore accept only the app's
        /// picker.
        /// </summary>
        public static void PreserveState(IDictionary<string, object> state, ListPicker listPicker)
        {
            state[GetKey(listPicker, "SelectedIndex")] = listPicker.SelectedIndex;
        }

        public static void RestoreState(IDictionary<string, object> state, ListPicker listPicker, int selectedIndex)
        {
            listPicker.SelectedIndex = GetValue(state, listPicker, "SelectedIndex", selectedIndex);
        }

        #endregion

        #region Slider, CheckBox, Button, ToggleSwitch

        public static void PreserveState(IDictionary<string, object> state, Slider slider)
        {
            state[GetKey(slider, "Value")] = slider.Value;
        }

        public static void RestoreState(IDictionary<string, object> state, Slider slider, double value)
        {
            slider.Value = GetValue(state, slider, "Value", value);
        }

        public static void PreserveState(IDictionary<string, object> state, CheckBox checkBox)
        {
            // IsChecked is a bool?, so an indeterminate (null) state is stored and comes back as
            // null.
            state[GetKey(checkBox, "IsChecked")] = checkBox.IsChecked;
        }

        public static void RestoreState(IDictionary<string, object> state, CheckBox checkBox, bool? isChecked)
        {
            checkBox.IsChecked = GetValue(state, checkBox, "IsChecked", isChecked);
        }

        public static void PreserveState(IDictionary<string, object> state, Button button)
        {
            state[GetKey(button, "Content")] = button.Content;
        }

        public static void RestoreState(IDictionary<string, object> state, Button button, object content)
        {
            button.Content = GetValue(state, button, "Content", content);
        }

        public static void PreserveState(IDictionary<string, object> state, ToggleSwitch toggleSwitch)
        {
            state[GetKey(toggleSwitch, "IsChecked")] = toggleSwitch.IsChecked;
            // Two entries are kept under separate keys, "Name.IsChecked" and "Name.Content".
            state[GetKey(toggleSwitch, "Content")] = toggleSwitch.Content;
        }

        /// <summary>
        /// IsChecked goes back first: its Checked/Unchecked handlers may set the content, which
        /// the stored content then replaces.
        /// </summary>
        public static void RestoreState(IDictionary<string, object> state, ToggleSwitch toggleSwitch, object content, bool? isChecked)
        {
            toggleSwitch.IsChecked = GetValue(state, toggleSwitch, "IsChecked", isChecked);
            toggleSwitch.Content = GetValue(state, toggleSwitch, "Content", content);
        }

        #endregion

        #region DatePicker, TimePicker

        public static void PreserveState(IDictionary<string, object> state, DatePicker datePicker)
        {
            // A picker with no value stores null, which is restored as null, not as the default.
            state[GetKey(datePicker, "Value")] = datePicker.Value;
        }

        public static void RestoreState(IDictionary<string, object> state, DatePicker datePicker, DateTime? value)
        {
            datePicker.Value = GetValue(state, datePicker, "Value", value);
        }

        public static void PreserveState(IDictionary<string, object> state, TimePicker timePicker)
        {
            state[GetKey(timePicker, "Value")] = timePicker.Value;
        }

        public static void RestoreState(IDictionary<string, object> state, TimePicker timePicker, DateTime? value)
        {
            timePicker.Value = GetValue(state, timePicker, "Value", value);
        }

        #endregion

        #region BalancemeterControl

        public static void PreserveState(IDictionary<string, object> state, BalancemeterControl balancemeter)
        {
            // The selected item is stored as a Guid under "Name.SelectedItem".
            state[GetKey(balancemeter, "SelectedItem")] = balancemeter.SelectedItem;
        }

        public static void RestoreState(IDictionary<string, object> state, BalancemeterControl balancemeter, Guid selectedItem)
        {
            balancemeter.SelectedItem = GetValue(state, balancemeter, "SelectedItem", selectedItem);
        }

        #endregion

        private static string GetKey(FrameworkElement control, string propertyName)
        {
            // For example, a control named TitleBox and the property "Text" give "TitleBox.Text".
            // Every unnamed control shares the key ".Text".
            return control.Name + "." + propertyName;
        }

        /// <summary>
        /// A stored null is returned as null, so a cleared picker or check box stays cleared.
        /// </summary>
        private static T GetValue<T>(IDictionary<string, object> state, FrameworkElement control, string propertyName, T defaultValue)
        {
            object value;
            if (state.TryGetValue(GetKey(control, propertyName), out value))
            {
                // For value types this is an unboxing cast, so the stored object must be exactly
                // T. An int stored where a double is read would throw InvalidCastException.
                return (T)value;
            }
            return defaultValue;
        }
    }
}
