// Stand-in for the CsWin32-generated Windows.Win32.Foundation surface (Microsoft.Windows.CsWin32, not served):
// the handle, string, result and inline-array typedefs that 029's generated files and their callers use,
// in the generator's shape. Compiled into EvriLix.Library beside 029's generated files (build/parts/029_EvriLix.props).
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{Value}")]
    public readonly partial struct HANDLE : IEquatable<HANDLE>
    {
        public readonly nint Value;
        public HANDLE(nint value) => this.Value = value;
        public static HANDLE Null => default;
        public bool IsNull => Value == default;
        public static implicit operator nint(HANDLE value) => value.Value;
        public static explicit operator HANDLE(nint value) => new HANDLE(value);
        public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;
        public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);
        public bool Equals(HANDLE other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is HANDLE other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => $"0x{this.Value:x}";
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct HWND : IEquatable<HWND>
    {
        public readonly nint Value;
        public HWND(nint value) => this.Value = value;
        public static HWND Null => default;
        public bool IsNull => Value == default;
        public static implicit operator nint(HWND value) => value.Value;
        public static explicit operator HWND(nint value) => new HWND(value);
        public static implicit operator HANDLE(HWND value) => new HANDLE(value.Value);
        public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;
        public static bool operator !=(HWND left, HWND right) => !(left == right);
        public bool Equals(HWND other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is HWND other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct BOOL : IEquatable<BOOL>
    {
        private readonly int value;
        public int Value => this.value;
        public BOOL(bool value) => this.value = value ? 1 : 0;
        public BOOL(int value) => this.value = value;
        public static implicit operator bool(BOOL value) => value.Value != 0;
        public static implicit operator BOOL(bool value) => new BOOL(value);
        public static explicit operator BOOL(int value) => new BOOL(value);
        public static bool operator ==(BOOL left, BOOL right) => left.value == right.value;
        public static bool operator !=(BOOL left, BOOL right) => !(left == right);
        public bool Equals(BOOL other) => this.value == other.value;
        public override bool Equals(object obj) => obj is BOOL other && this.Equals(other);
        public override int GetHashCode() => this.value.GetHashCode();
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct VARIANT_BOOL : IEquatable<VARIANT_BOOL>
    {
        public readonly short Value;
        public VARIANT_BOOL(short value) => this.Value = value;
        public static implicit operator short(VARIANT_BOOL value) => value.Value;
        public static explicit operator VARIANT_BOOL(short value) => new VARIANT_BOOL(value);
        public static bool operator ==(VARIANT_BOOL left, VARIANT_BOOL right) => left.Value == right.Value;
        public static bool operator !=(VARIANT_BOOL left, VARIANT_BOOL right) => !(left == right);
        public bool Equals(VARIANT_BOOL other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is VARIANT_BOOL other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct HRESULT : IEquatable<HRESULT>
    {
        public readonly int Value;
        public HRESULT(int value) => this.Value = value;
        public static readonly HRESULT S_OK = (HRESULT)0;
        public static readonly HRESULT S_FALSE = (HRESULT)1;
        public static readonly HRESULT E_FAIL = (HRESULT)unchecked((int)0x80004005);
        public static readonly HRESULT E_INVALIDARG = (HRESULT)unchecked((int)0x80070057);
        public static implicit operator int(HRESULT value) => value.Value;
        public static explicit operator HRESULT(int value) => new HRESULT(value);
        public static bool operator ==(HRESULT left, HRESULT right) => left.Value == right.Value;
        public static bool operator !=(HRESULT left, HRESULT right) => !(left == right);
        public bool Equals(HRESULT other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is HRESULT other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "0x{0:X8}", this.Value);
        public bool Succeeded => this.Value >= 0;
        public bool Failed => this.Value < 0;
        public HRESULT ThrowOnFailure(nint errorInfo = default)
        {
            Marshal.ThrowExceptionForHR(this.Value, errorInfo);
            return this;
        }
    }

    [DebuggerDisplay("{Value}")]
    public readonly partial struct NTSTATUS : IEquatable<NTSTATUS>
    {
        public readonly int Value;
        public NTSTATUS(int value) => this.Value = value;
        public static readonly NTSTATUS STATUS_SUCCESS = (NTSTATUS)0;
        public static readonly NTSTATUS STATUS_NO_MORE_FILES = (NTSTATUS)unchecked((int)0x80000006);
        public static readonly NTSTATUS STATUS_ACCESS_DENIED = (NTSTATUS)unchecked((int)0xC0000022);
        public static implicit operator int(NTSTATUS value) => value.Value;
        public static explicit operator uint(NTSTATUS value) => (uint)value.Value;
        public static explicit operator NTSTATUS(int value) => new NTSTATUS(value);
        public static bool operator ==(NTSTATUS left, NTSTATUS right) => left.Value == right.Value;
        public static bool operator !=(NTSTATUS left, NTSTATUS right) => !(left == right);
        public bool Equals(NTSTATUS other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is NTSTATUS other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }

    [DebuggerDisplay("{Value}")]
    public unsafe readonly partial struct PWSTR : IEquatable<PWSTR>
    {
        public readonly char* Value;
        public PWSTR(char* value) => this.Value = value;
        public static implicit operator char*(PWSTR value) => value.Value;
        public static implicit operator PWSTR(char* value) => new PWSTR(value);
        public static implicit operator PCWSTR(PWSTR value) => new PCWSTR(value.Value);
        public static bool operator ==(PWSTR left, PWSTR right) => left.Value == right.Value;
        public static bool operator !=(PWSTR left, PWSTR right) => !(left == right);
        public bool Equals(PWSTR other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is PWSTR other && this.Equals(other);
        public override int GetHashCode() => ((nint)this.Value).GetHashCode();
        public int Length
        {
            get
            {
                char* p = this.Value;
                if (p is null) return 0;
                while (*p != '\0') p++;
                return checked((int)(p - this.Value));
            }
        }
        public override string ToString() => this.Value is null ? null : new string(this.Value);
        public Span<char> AsSpan() => this.Value is null ? default : new Span<char>(this.Value, this.Length);
    }

    [DebuggerDisplay("{Value}")]
    public unsafe readonly partial struct PCWSTR : IEquatable<PCWSTR>
    {
        public readonly char* Value;
        public PCWSTR(char* value) => this.Value = value;
        public static explicit operator char*(PCWSTR value) => value.Value;
        public static implicit operator PCWSTR(char* value) => new PCWSTR(value);
        public bool Equals(PCWSTR other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is PCWSTR other && this.Equals(other);
        public override int GetHashCode() => ((nint)this.Value).GetHashCode();
        public int Length
        {
            get
            {
                char* p = this.Value;
                if (p is null) return 0;
                while (*p != '\0') p++;
                return checked((int)(p - this.Value));
            }
        }
        public override string ToString() => this.Value is null ? null : new string(this.Value);
        public ReadOnlySpan<char> AsSpan() => this.Value is null ? default : new ReadOnlySpan<char>(this.Value, this.Length);
    }

    [DebuggerDisplay("{Value}")]
    public unsafe readonly partial struct PSTR : IEquatable<PSTR>
    {
        public readonly byte* Value;
        public PSTR(byte* value) => this.Value = value;
        public static implicit operator byte*(PSTR value) => value.Value;
        public static implicit operator PSTR(byte* value) => new PSTR(value);
        public bool Equals(PSTR other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is PSTR other && this.Equals(other);
        public override int GetHashCode() => ((nint)this.Value).GetHashCode();
        public override string ToString() => this.Value is null ? null : new string((sbyte*)this.Value);
    }

    public partial struct SIZE
    {
        public int cx;
        public int cy;
        public SIZE(int cx, int cy) { this.cx = cx; this.cy = cy; }
    }

    public partial struct DECIMAL
    {
        public ushort wReserved;
        public byte scale;
        public byte sign;
        public uint Hi32;
        public ulong Lo64;
    }

    [InlineArray(260)]
    public partial struct __CHAR_260 { private CHAR _0; }

    [InlineArray(14)]
    public partial struct __CHAR_14 { private CHAR _0; }
}

namespace Windows.Win32
{
    /// <summary>A fixed inline buffer of 256 chars (a null-terminated name).</summary>
    [InlineArray(256)]
    public partial struct __char_256
    {
        private char _0;
        public override unsafe string ToString()
        {
            ReadOnlySpan<char> span = this;
            int end = span.IndexOf('\0');
            return new string(end < 0 ? span : span.Slice(0, end));
        }
    }

    [InlineArray(260)]
    public partial struct __char_260
    {
        private char _0;
        public override string ToString()
        {
            ReadOnlySpan<char> span = this;
            int end = span.IndexOf('\0');
            return new string(end < 0 ? span : span.Slice(0, end));
        }
    }

    [InlineArray(14)]
    public partial struct __char_14
    {
        private char _0;
        public override string ToString()
        {
            ReadOnlySpan<char> span = this;
            int end = span.IndexOf('\0');
            return new string(end < 0 ? span : span.Slice(0, end));
        }
    }

    [InlineArray(16)]
    public partial struct __byte_16 { private byte _0; }

    /// <summary>The first element of a variable-length array that trails a struct.</summary>
    public partial struct VariableLengthInlineArray<T>
        where T : unmanaged
    {
        public T e0;

        public unsafe ref T this[int index]
        {
            [UnscopedRef]
            get => ref Unsafe.Add(ref this.e0, index);
        }

        [UnscopedRef]
        public unsafe Span<T> AsSpan(int length) => MemoryMarshal.CreateSpan(ref this.e0, length);
    }

    /// <summary>The first element of a variable-length array whose length field has the type TLength.</summary>
    public partial struct VariableLengthInlineArray<T, TLength>
        where T : unmanaged
        where TLength : unmanaged
    {
        public T e0;

        public unsafe ref T this[int index]
        {
            [UnscopedRef]
            get => ref Unsafe.Add(ref this.e0, index);
        }

        [UnscopedRef]
        public unsafe Span<T> AsSpan(int length) => MemoryMarshal.CreateSpan(ref this.e0, length);
    }
}
