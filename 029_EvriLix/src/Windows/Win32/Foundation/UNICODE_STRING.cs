namespace Windows.Win32.Foundation;

/// <summary>
/// Lengths count bytes, not characters. A 5-character string has Length 10, and MaximumLength of
/// 10, or 12 with a terminating null. Because both are ushort, the buffer holds at most 32767
/// UTF-16 characters.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct UNICODE_STRING
{
    /// <summary>
    ///  <para>
    ///  The length of the string pointed to by the <c>Buffer</c> member, in bytes, not including the terminating
    ///  null character if any. This length is always less than or equal to the MaximumLength value. The value of this
    ///  member should be greater than zero if the <c>Buffer</c> member is not NULL. If <c>Buffer</c> is NULL, set this
    ///  value to zero.
    ///  </para>
    /// </summary>
    public ushort Length;

    /// <summary>
    ///  <para>
    ///  The length of the buffer pointed to by the <c>Buffer</c> member, in bytes. The maximum size of this buffer is
    ///  limited to USHRT_MAX because the <c>Length</c> and <c>MaximumLength</c> members limit their size to a 16-bit
    ///  unsigned value. The value of this member should be greater than zero if the <c>Buffer</c> member is not NULL.
    ///  If <c>Buffer</c> is NULL, this value member should be set to zero.
    ///  </para>
    /// </summary>
    public ushort MaximumLength;

    /// <summary>
    ///  <para>A pointer to the string buffer. This string buffer consists of Unicode characters.</para>
    /// </summary>
    public PWSTR Buffer;
}
