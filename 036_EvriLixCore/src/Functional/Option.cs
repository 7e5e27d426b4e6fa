using System;

namespace EvriLix.Core.Functional
{
	/// <summary>
	/// Optional value; default(Option&lt;T&gt;) equals None.
	/// </summary>
	public readonly struct Option<T>
	{
		private readonly T _value;
		private readonly bool _hasValue;

		public static Option<T> None => default;

		public static Option<T> Some(T obj) => new Option<T>(obj);

		private Option(T value)
		{
			_value = value;
			_hasValue = value != null;
		}

		/// <summary>
		/// Indicates if a value is contained by the option.
		/// Liked by C# convention, <c>null</c> value are considered empty as opposed to other option implementations.
		/// </summary>
		public bool HasValue => _hasValue;

		/// <summary>
		/// It the option contains a value, it can be retrieved here.
		/// An <see cref="InvalidOperationException"/> will be thrown if the option has no value.
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public T Value
		{
			get
			{
				if (!HasValue)
				{
					throw new InvalidOperationException();
				}

				return _value;
			}
		}

		public override string ToString()
		{
			if (!HasValue)
			{
				return "No value";
			}

			return Value.ToString();
		}

		/// <summary>
		/// Converting null gives an option with no value, the same as Some(null).
		/// </summary>
		public static implicit operator Option<T>(T value)
		{
			return new Option<T>(value);
		}
	}
}
