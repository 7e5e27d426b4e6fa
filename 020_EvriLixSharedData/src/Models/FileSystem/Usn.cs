using System;

namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// USN (Update Sequence Number) is a unique identifier assigned to each
/// object on an NTFS volume.
/// </summary>
public readonly struct Usn : IEquatable<Usn>
{
    #region public API
    /// <summary>
    /// Ordering below compares this raw value, so USNs from different volumes or journals should
    /// not be compared.
    /// </summary>
    public long Value { get; }

    public Usn(long value) => Value = value;

    #endregion
    #region static stuff

    #region equality boilerplate

    /// <summary>
    /// Prints the bare number, so this text is safe to parse back as a long.
    /// </summary>
    public override string ToString() => Value.ToString();

    public override bool Equals(object? obj) => obj is Usn usn && Equals(usn);
    public bool Equals(Usn other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();

    public static bool operator == (Usn usn1, Usn usn2) => usn1.Equals(usn2);
    public static bool operator != (Usn usn1, Usn usn2) => !(usn1 == usn2);

    /// <summary>
    /// Equality and ordering both use only Value, so they stay consistent with each other and with
    /// GetHashCode.
    /// </summary>
    public static bool operator <= (Usn usn1, Usn usn2) => usn1.Value <= usn2.Value;
    public static bool operator >= (Usn usn1, Usn usn2) => usn1.Value >= usn2.Value;
    public static bool operator <  (Usn usn1, Usn usn2) => usn1.Value <  usn2.Value;
    public static bool operator >  (Usn usn1, Usn usn2) => usn1.Value >  usn2.Value;

    #endregion boilerplate

    /// <summary>
    /// All volumes start with USN set to zero.
    /// </summary>
    public static Usn Zero => new Usn(0);

    /// <summary>
    /// Implicit so raw journal offsets convert without a cast; a negative long converts unchecked
    /// as well.
    /// </summary>
    public static implicit operator Usn(long value) => new Usn(value);

    #endregion
}
