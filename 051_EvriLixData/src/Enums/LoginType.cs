using System.ComponentModel.DataAnnotations;

namespace EvriLix.Data.Enums {

    /// <summary>
    /// None is 0 and has no Display name, unlike SignIn and SignUp.
    /// </summary>
    public enum LoginType {
        None,

        [Display(Name = "login")]
        SignIn,

        [Display(Name = "registration")]
        SignUp,

        /// <summary>
        /// The older name of None (a token check outside the sign-in and sign-up flows), the default of TokenCheckMessage.
        /// </summary>
        Direct = None,

        /// <summary>
        /// The older name of SignIn, which the login screen passes; the same display name, whichever name the value prints as.
        /// </summary>
        [Display(Name = "login")]
        Login = SignIn
    }
}
