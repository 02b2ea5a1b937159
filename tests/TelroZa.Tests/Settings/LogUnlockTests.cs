using TelroZa.Core.ViewModels;
using Xunit;

namespace TelroZa.Tests.Settings
{
    public class LogUnlockTests
    {
        /// <summary>
        /// The log detail opens only for the six digits the shown number calls for; the number is
        /// six digits and stays the same while the page lives. (No valid code is derived here: that
        /// would be a key generator.)
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("12345")]
        [InlineData("abcdef")]
        public void TheLogDetailStaysLockedForACodeThatIsNotTheOneCalledFor(string code)
        {
            using (var app = new AppHarness())
            {
                var log = app.Resolve<LogViewModel>();
                string shown = log.ValidationKey;
                Assert.Matches("^[1-9][0-9]{5}$", shown);
                Assert.Equal(shown, log.ValidationKey);

                log.Password = code;
                log.VerifyLicensedToViewLogCommand.Execute(null);

                Assert.False(log.IsViewLogDetailAllowed);
            }
        }
    }
}
