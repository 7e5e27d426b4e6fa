// Stand-in for the native core (ralveria): the share link's static operations, which the bindings hand to the core;
// the core is not in this repository, so each ends at once through NativeCore (Module1.cs beside this file) with an
// unavailable transaction. The rest of ShareLink is in 019_melranex/src/ralveria/ralveria.cs.
namespace ralveria
{
    public abstract partial class ShareLink
    {
        public static ShareLinkCreationTransaction Create(Uuid journalId, ShareLinkSpec spec) => new NativeCore.UnavailableShareLinkCreationTransaction();
        public static ShareLinkInfoTransaction GetInfo(Uuid shareLinkId) => new NativeCore.UnavailableShareLinkInfoTransaction();
        public static ProtectionTransaction GetProtection(Uuid shareLinkId, Environment environment) => new NativeCore.UnavailableProtectionTransaction();
        public static Transaction Revoke(Uuid shareLinkId) => new NativeCore.UnavailableTransaction();
        public static Transaction Update(Uuid journalId, ShareLinkSpec spec) => new NativeCore.UnavailableTransaction();
    }
}
