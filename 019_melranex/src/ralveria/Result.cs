using System;

namespace ralveria
{
/// <summary>
/// Either a value or the core's error; GetValue on a failed result throws.
/// </summary>
public class Result<T>
{
    private readonly T _value;
    private readonly Error _error;
    private Result(T value, Error error)
    {
        this._value = value;
        this._error = error;
    }
    public bool IsSuccessful
    {
        get
        {
            return this._error == null;
        }
    }
    public static Result<T> FromValue(T value)
    {
        return new Result<T>(value, null);
    }
    public static Result<T> FromError(Error error)
    {
        return new Result<T>(default, error ?? throw new ArgumentNullException(nameof(error)));
    }
    public T GetValue()
    {
        if (this._error != null)
        {
            throw new InvalidOperationException("The result holds an error: " + this._error.Message);
        }
        return this._value;
    }
    public Error GetError()
    {
        return this._error;
    }
}
}
