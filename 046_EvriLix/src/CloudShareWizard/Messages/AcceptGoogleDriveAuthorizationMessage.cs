/*
 * Carries a redirect Uri, which starts as the constructor argument and stays settable afterwards.
 */
using System;

namespace EvriLix.CloudShareWizard.Messages
{
    public class AcceptGoogleDriveAuthorizationMessage
    {
        public Uri Uri { get; set; }

        public AcceptGoogleDriveAuthorizationMessage(Uri googleDriveRedirectUri)
        {
            Uri = googleDriveRedirectUri;
        }
    }
}
