using System;
using MelneRia.Host;
using Xunit;

namespace MelneRia.Tests
{
    /// <summary>
    /// The app's jobs, run through the phone host as a user would, against the web service's
    /// replacement.
    /// </summary>
    public class AppTests
    {
        public AppTests()
        {
            TestStore.Clear();
            ServiceHost.IsDown = false;
        }

        [Fact]
        public void Start_OnAnEmptyStore_ShowsTheLoginPage()
        {
            string screen;
            PhoneHost phone = PhoneHost.Start(out screen);

            Assert.Contains("== /LoginPage.xaml?openMainPage=true ==", screen);
            Assert.Contains("UserNameTextBox: box \"\"", screen);
            Assert.Contains("SignInButton: button \"sign in\"", screen);
            Assert.Contains("SignUpPage.xaml", phone.Do("tap SignUpButton"));
            Assert.Contains("== /LoginPage.xaml?openMainPage=true ==", phone.Do("back"));
        }
    }
}
