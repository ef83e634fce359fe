// Stand-in for the Sign in with Apple plugin: no dialog; a login gives a new auth code, or ends as a test asked.
using System;
using System.Threading.Tasks;

namespace Velleza.Plugin.AppleSignIn
{
    /// <summary>
    /// Signs in with Apple and gives the authorization code; null when the user cancels.
    /// </summary>
    public static class Helper
    {
        public enum Outcome
        {
            Success,
            Cancel,
        }

        /// <summary>How the next login ends; it returns to Success after each login.</summary>
        public static Outcome NextResult = Outcome.Success;

        public static Task<string> Login()
        {
            var outcome = NextResult;
            NextResult = Outcome.Success;
            return Task.FromResult(outcome == Outcome.Success ? "c" + Guid.NewGuid().ToString("N") : null);
        }
    }
}
