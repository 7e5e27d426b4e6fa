/*
 * Pairs an integer code with a message string, both fixed at construction.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class ErrorInfo
	{
/* private data members */
		private int @_code;
		private string @_message;

/* public properties */
		public int @Code
		{
			get
			{
				return (this._code);
			}
		}
		public string @Message
		{
			get
			{
				return (this._message);
			}
		}

/* public constructors */
		public ErrorInfo(int @code, string @message)
		{
			/* managed construction */
			this._code = @code;
			this._message = @message;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			System.ValueType @code;

			// The int is boxed before formatting, so code 5 with message "bad" yields "ErrorInfo
			// {Code5, Messagebad}".
			@code = this._code;
			@result = System.String.Format("ErrorInfo {{Code{0}, Message{1}}}", @code, this._message);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
