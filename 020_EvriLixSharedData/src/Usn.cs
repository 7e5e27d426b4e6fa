namespace EvriLix.Shared.Data;

/// <summary>
/// A reference to an NTFS change-journal USN record. The value is ordered in
/// journal order within the current USN journal ID; compare records with the
/// USN journal ID they came from.
/// </summary>
public readonly struct Usn : IEquatable<Usn>
{
    /// <summary>
    /// Only a starting value; a comparison means something only between records of the same journal
    /// ID, which this type does not hold.
    /// </summary>
    public static Usn Zero
        => new(0);

    public long Value { get; }

    public Usn(long value)
    {
        Value = value;
    }

    public override string ToString()
        => Value.ToString();

    public override bool Equals(object? obj)
        => obj is Usn usn && Equals(usn);

    public bool Equals(Usn other)
        => Value == other.Value;

    public override int GetHashCode()
        => Value.GetHashCode();

    public static bool operator ==(Usn usn1, Usn usn2)
        => usn1.Equals(usn2);

    public static bool operator !=(Usn usn1, Usn usn2)
        => !(usn1 == usn2);

    public static bool operator <=(Usn usn1, Usn usn2)
        => usn1.Value <= usn2.Value;

    public static bool operator >=(Usn usn1, Usn usn2)
        => usn1.Value >= usn2.Value;

    public static bool operator <(Usn usn1, Usn usn2)
        => usn1.Value < usn2.Value;

    public static bool operator >(Usn usn1, Usn usn2)
        => usn1.Value > usn2.Value;

    /// <summary>
    /// Implicit, so a raw long from a journal record can be passed wherever a Usn is wanted.
    /// </summary>
    public static implicit operator Usn(long value) => new(value);
}
