/*
 * Values carried by a deep link: the login type and its exchange token.
 */
using EvriLix.Data.Enums;

namespace Melranex.Authentication.Models {
    public class DeepLinkArguments {
        public LoginType LoginType { get; set; }
        public string ExchangeToken { get; set; }
    }
}
