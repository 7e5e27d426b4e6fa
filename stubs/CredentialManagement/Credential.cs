// Stand-in for the CredentialManagement library (a wrapper of the Windows Credential Manager; no registry
// serves it): a credential kept under its target name, with the calls that 035's WindowsCredentialService
// makes, handed on to Meziantou.Framework.Win32.CredentialManager, which does that work.
using System;
using Meziantou.Framework.Win32;

namespace CredentialManagement;

public enum CredentialType
{
    Generic = 1
}

public enum PersistanceType
{
    Session = 1,
    LocalComputer = 2,
    Enterprise = 3
}

public class Credential : IDisposable
{
    public Credential()
    {
    }

    public Credential(string username, string password, string target)
    {
        Username = username;
        Password = password;
        Target = target;
    }

    public string Username { get; set; }

    public string Password { get; set; }

    public string Target { get; set; }

    public CredentialType Type { get; set; } = CredentialType.Generic;

    public PersistanceType PersistanceType { get; set; } = PersistanceType.Session;

    public bool Exists() => CredentialManager.ReadCredential(Target) != null;

    public bool Load()
    {
        var credential = CredentialManager.ReadCredential(Target);
        if (credential == null)
        {
            return false;
        }

        Username = credential.UserName;
        Password = credential.Password;
        return true;
    }

    public bool Save()
    {
        try
        {
            CredentialManager.WriteCredential(Target, Username ?? string.Empty, Password, (CredentialPersistence)PersistanceType);
            return true;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    public bool Delete()
    {
        try
        {
            CredentialManager.DeleteCredential(Target);
            return true;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    public void Dispose()
    {
    }
}
