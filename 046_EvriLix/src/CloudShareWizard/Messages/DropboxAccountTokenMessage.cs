/*
 * Carries a redirect Uri, which starts as the constructor argument and stays settable.
 */
using System;

namespace EvriLix.CloudShareWizard.Messages
{
    public class DropboxAccountTokenMessage
    {
        public Uri Uri { get; set; }

        public DropboxAccountTokenMessage(Uri dropboxRedirectUri)
        {
            Uri = dropboxRedirectUri;
        }
    }
}
