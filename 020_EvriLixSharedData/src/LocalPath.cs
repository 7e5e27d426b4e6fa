using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace EvriLix.Shared.Data;

/// <summary>
/// A local drive-letter path, stored in its normalized Win32 form:
/// <c>X:\dir\file.ext</c>, with no trailing separator below the drive root.
///
/// The normalization contract is part of the type: every value is non-null and
/// fully normalized. Two values are equal exactly when they name the same
/// entry, and <see cref="GetHashCode"/> agrees with equality. <see cref="Parent"/>
/// of a drive root is <see langword="null"/>.
///
/// Construct it with <see cref="Parse"/>, <see cref="Join(string[])"/>, or
/// <see cref="Combine"/> — never store a raw string in a <c>LocalPath</c>-typed slot.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public readonly struct LocalPath : IEquatable<LocalPath>
{
    /// <summary>
    /// <c>MAX_PATH</c> for shell-visible paths: anything at or past this length
    /// (259 + NUL &lt; 260) is too long for the shell.
    /// </summary>
    public const int MaxShellPathLength = 260;

    /// <summary>
    /// Null only in a default instance; every constructed value holds a normalized string, which
    /// Value enforces on access.
    /// </summary>
    private readonly string _value;

    private LocalPath(string value) => _value = value;

    /// <summary>A default (zero-initialized) <see cref="LocalPath"/> holds no path; every accessor throws on it.</summary>
    private string Value => _value ?? throw new InvalidOperationException(
        "This LocalPath is default and holds no path. Build one with Parse, Join, or Combine.");

    /// <summary>
    /// The final component — the file or directory name:
    /// for <c>C:\a\b.txt</c> this is <c>b.txt</c>; for a drive root, the empty string.
    /// </summary>
    public string Name
    {
        get
        {
            // A normalized path always holds the backslash after the drive letter, so for "C:\"
            // this finds index 2 and the name is empty.
            int slash = Value.LastIndexOf('\\');
            return slash < 0 ? Value : Value[(slash + 1)..];
        }
    }

    /// <summary>
    /// The containing directory, or <see langword="null"/> at a drive root. By
    /// the normalization contract, <c>C:\Users</c> has parent <c>C:\</c>, which
    /// has no parent.
    /// </summary>
    public LocalPath? Parent
    {
        get
        {
            // Relies on normalization: only a root is three characters or fewer, since every other
            // path has at least one component after "X:\".
            if (Value.Length <= 3) return null; // "X:\" — a drive root has no parent
            int slash = Value.LastIndexOf('\\');
            // C:\dir -> C:\ ; C:\dir\sub -> C:\dir
            return slash <= 2 ? new LocalPath(Value[..3]) : new LocalPath(Value[..slash]);
        }
    }

    /// <summary>
    /// True when this path is at or past <see cref="MaxShellPathLength"/>.
    /// </summary>
    public bool IsTooLongForShell => Value.Length >= MaxShellPathLength;

    /// <summary>
    /// The number of UTF-16 characters the Win32 form occupies including the
    /// <c>\\?\</c> prefix and the terminating NUL — what a caller must size a
    /// buffer for before <see cref="WriteWin32"/>.
    /// </summary>
    public int Win32CharsWithNull => 4 + Value.Length + 1;

    /// <summary>
    /// Parses and validates a local drive-letter path. A relative path is resolved
    /// to a full one; a UNC path, a device path, or a volume GUID path is rejected
    /// with <see cref="ArgumentException"/>.
    /// </summary>
    public static LocalPath Parse(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        // Prefixed device paths: only the drive-letter form carries through.
        ReadOnlySpan<char> body = path.AsSpan();
        // The long-path prefix is stripped before the checks, so "\\?\C:\x" parses like "C:\x";
        // "\\?\UNC\..." is then caught as a network path.
        if (body.StartsWith(@"\\?\".AsSpan()))
            body = body[4..];

        // Runs on the raw form too, because GetFullPath would turn these prefixes into shapes the
        // later drive-root test could misread.
        EnsureLocalVolume(body);

        // Already fully normalized (backslash separators, no trailing
        // separator, no dot segments — the shape Normalize produces even for
        // drive roots): adopt it as-is.
        if (IsFullyNormalized(body))
            return new LocalPath(body.Length == path.Length
                ? path
                : body.ToString());

        // When no prefix was stripped, the original string is reused rather than copied.
        return new LocalPath(Normalize(body.Length == path.Length
            ? path
            : body.ToString()));
    }

    /// <summary>
    /// Joins this path with each of <paramref name="parts"/> in order, producing
    /// a normalized path. Null and empty parts are skipped.
    /// </summary>
    public LocalPath Join(params string[] parts)
    {
        // A struct copy; with no parts, this path comes back unchanged.
        var result = this;
        foreach (var part in parts)
        {
            if (!string.IsNullOrEmpty(part))
                result = result.Combine(part);
        }
        return result;
    }

    /// <summary>
    /// Joins a single leaf. The fast path is pure string concatenation: this
    /// path is already normalized, so a plain name is appended as it is.
    /// Multi-component leaves are joined one component at a time; a leaf
    /// holding a NUL or a '.'/'..' segment is resolved through <see cref="Parse"/>.
    /// </summary>
    public LocalPath Combine(string leaf)
    {
        ArgumentException.ThrowIfNullOrEmpty(leaf);
        ReadOnlySpan<char> rest = leaf.AsSpan();
        // A NUL goes through Path.Combine and Parse so that GetFullPath rejects it, instead of
        // letting it into the stored string.
        if (rest.Contains('\0'))
            return Parse(Path.Combine(Value, leaf));
        // Runs once at most: it returns when the leaf has a separator and breaks when it has none.
        for (; ; )
        {
            int sep = rest.IndexOfAny('\\', '/');
            if (sep < 0)
                break;

            LocalPath current = this;
            ReadOnlySpan<char> chars = rest;
            while (!chars.IsEmpty)
            {
                int nextSep = chars.IndexOfAny('\\', '/');
                ReadOnlySpan<char> component;
                if (nextSep < 0)
                {
                    component = chars;
                    chars = default;
                }
                else
                {
                    component = chars[..nextSep];
                    chars = chars[(nextSep + 1)..];
                }
                // Empty components from doubled or leading or trailing separators are skipped, so
                // "a//b\" joins as "a" then "b".
                if (!component.IsEmpty)
                    current = current.Combine(component.ToString());
            }
            return current;
        }
        // A lone "." or ".." has to be resolved; concatenated as is, it would break the
        // no-dot-segment contract.
        if (IsDotSegment(rest))
            return Parse(Path.Combine(Value, leaf));
        // Only a drive root ends with a backslash, so "C:\" + "x" needs none and "C:\a" + "x"
        // needs one.
        bool needSep = Value.Length > 0 && Value[^1] != '\\';
        // One right-sized allocation written through the span.
        return new LocalPath(string.Create(
            Value.Length + (needSep ? 1 : 0) + leaf.Length,
            (Value, leaf, needSep),
            static (span, state) =>
            {
                state.Value.AsSpan().CopyTo(span);
                int at = state.Value.Length;
                if (state.needSep)
                {
                    span[at] = '\\';
                    at++;
                }
                state.leaf.AsSpan().CopyTo(span[at..]);
            }));
    }

    /// <summary>
    /// Whether this path is strictly beneath <paramref name="root"/> —
    /// case-insensitive, and false for the root itself.
    /// </summary>
    public bool IsUnder(LocalPath root)
    {
        ReadOnlySpan<char> value = Value.AsSpan();
        ReadOnlySpan<char> rootValue = root.Value.AsSpan();
        // Length check first: either branch below requires Value.Length >
        // rootValue.Length regardless, so rejecting a path that isn't even
        // long enough for that comparison early is also what makes the
        // branches themselves safe to read.
        if (value.Length <= rootValue.Length)
            return false;
        // The compare is case-insensitive to match Equals, so "c:\A\b" counts as under "C:\a".
        if (!value.StartsWith(rootValue, StringComparison.OrdinalIgnoreCase))
            return false;
        // A boundary check: "C:\ab" is not under "C:\a". A root already ends with '\\', so any
        // longer match lies beneath it.
        return rootValue[^1] == '\\' || value[rootValue.Length] == '\\';
    }

    /// <summary>
    /// The remainder after <paramref name="root"/>, with no leading separator.
    /// Throws if this path is not under <paramref name="root"/>.
    /// </summary>
    public string RelativeTo(LocalPath root)
    {
        if (!IsUnder(root))
            throw new ArgumentException("The path is not under the given root.", nameof(root));

        int start = root.Value.Length;
        // Skips the separator after a non-root prefix; after a root such as "C:\" the remainder
        // starts right at the name.
        if (Value[start] == '\\')
            start++;
        return Value[start..];
    }

    /// <summary>
    /// The Win32 long-path string: the <c>\\?\</c> prefix plus the path itself.
    /// Unlike <c>Path.GetFullPath</c>, this performs no dot-segment or trailing
    /// dot/space resolution.
    /// </summary>
    public string ForWin32()
        => string.Create(4 + Value.Length, Value, static (span, value) => WritePrefixAndPath(span, value));

    /// <summary>
    /// Writes the Win32 long-path string and its terminating NUL into
    /// <paramref name="destination"/> without allocating — the entry point for
    /// callers building native P/Invoke buffers. Throws if the span is shorter
    /// than <see cref="Win32CharsWithNull"/>.
    /// </summary>
    public void WriteWin32(Span<char> destination)
    {
        int required = Win32CharsWithNull;
        if (destination.Length < required)
            throw new ArgumentException(
                $"Buffer is {destination.Length} chars; {required} are required.", nameof(destination));
        // Only the first Win32CharsWithNull - 1 characters are written, so a larger buffer keeps
        // its tail, and the NUL goes right after the path.
        WritePrefixAndPath(destination[..(required - 1)], Value);
        destination[required - 1] = '\0';
    }

    public ReadOnlySpan<char> AsSpan() => Value.AsSpan();

    /// <summary>
    /// Comparing the raw field lets two default values equal each other without throwing; the
    /// case-insensitive compare matches IsUnder and GetHashCode.
    /// </summary>
    public bool Equals(LocalPath other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is LocalPath other && Equals(other);

    /// <summary>
    /// Hashing uses the same ignore-case comparer as Equals, so paths differing only in case hash
    /// alike; a default value hashes to 0.
    /// </summary>
    public override int GetHashCode()
        => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);

    public static bool operator ==(LocalPath left, LocalPath right) => left.Equals(right);

    public static bool operator !=(LocalPath left, LocalPath right) => !left.Equals(right);

    /// <summary>
    /// Unlike the other members this does not throw on a default value, so debugger display and
    /// logging keep working.
    /// </summary>
    public override string ToString() => _value ?? "";

    private static void WritePrefixAndPath(Span<char> destination, string value)
    {
        destination[0] = '\\';
        destination[1] = '\\';
        destination[2] = '?';
        destination[3] = '\\';
        value.AsSpan().CopyTo(destination[4..]);
    }

    private static string Normalize(string path)
    {
        string normalized;
        try
        {
            // Resolves relative input against the process's current directory, so the same
            // relative string can give different paths.
            normalized = Path.GetFullPath(path);
        }
        catch (Exception exception) when (
            exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            throw new ArgumentException("The path is not a local drive-letter path.", nameof(path), exception);
        }

        // Root paths keep their one trailing backslash ("C:\"); everything else
        // loses a trailing separator so equality and string compares agree.
        if (normalized.Length > 3)
            normalized = normalized.TrimEnd('\\');
        // Checked again after GetFullPath, because the resolved form can be a device or UNC path
        // even when the input was not.
        EnsureLocalVolume(normalized);

        if (!HasDriveRoot(normalized))
            throw new ArgumentException("The path is not a local drive-letter path.", nameof(path));

        // The type's contract is backslash separators, so a forward-slash root
        // separator is replaced.
        if (normalized[2] == '/')
            normalized = normalized[..2] + "\\" + normalized[3..];
        return normalized;
    }

    private static void EnsureLocalVolume(ReadOnlySpan<char> path)
    {
        if (path.StartsWith(@"\\.\".AsSpan()))
            throw new ArgumentException("Device paths are not allowed.", nameof(path));

        if (path.StartsWith(@"\\".AsSpan()) ||
            path.StartsWith("UNC\\".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Network paths are not allowed.", nameof(path));
        }

        if (path.StartsWith("GLOBALROOT".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Device paths are not allowed.", nameof(path));
        }

        if (path.StartsWith("Volume{".AsSpan(), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Volume GUID paths are not allowed.", nameof(path));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool HasDriveRoot(ReadOnlySpan<char> path)
        => path.Length >= 3 && char.IsAsciiLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/');

    /// <summary>
    /// True when <paramref name="path"/> is already in the shape Normalize
    /// produces: a drive root with a backslash (<c>X:\</c>), or a root plus
    /// backslash-separated components with no empty, '.', or '..' segments and
    /// no trailing separator.
    /// "X:" alone, '/' anywhere, or any segment that GetFullPath would have
    /// collapsed all fall back to the full Normalize path.
    /// </summary>
    private static bool IsFullyNormalized(ReadOnlySpan<char> path)
    {
        // Every '/' or "X:" form is sent to Normalize, so a value taken as-is only ever uses
        // backslash separators.
        if (!HasDriveRoot(path) || path[2] != '\\' || path.IndexOf('/') >= 0 || path.IndexOf('\0') >= 0)
            return false;

        // "X:\" exactly — the only form with a separator at the end.
        if (path.Length > 3 && path[^1] == '\\')
            return false;

        ReadOnlySpan<char> rest = path[3..];
        while (!rest.IsEmpty)
        {
            int sep = rest.IndexOf('\\');
            ReadOnlySpan<char> component;
            if (sep < 0)
            {
                component = rest;
                rest = default;
            }
            else
            {
                component = rest[..sep];
                rest = rest[(sep + 1)..];
                // An empty component here means a doubled backslash; GetFullPath would collapse
                // it, so this form is not yet normalized.
                if (component.IsEmpty)
                    return false;
            }

            if (IsDotSegment(component))
                return false;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsDotSegment(ReadOnlySpan<char> segment)
        => segment.SequenceEqual(".".AsSpan()) || segment.SequenceEqual("..".AsSpan());
}
