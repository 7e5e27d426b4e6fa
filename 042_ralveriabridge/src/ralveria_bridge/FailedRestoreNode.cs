/*
 * Pairs a node id with the ErrorInfo that describes why that node failed, both set once in the
 * constructor.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class FailedRestoreNode
	{
/* private data members */
		private string @_id;
		private ErrorInfo @_error;

/* public properties */
		public string @Id
		{
			get
			{
				return (this._id);
			}
		}
		public ErrorInfo @Error
		{
			get
			{
				return (this._error);
			}
		}

/* public constructors */
		public FailedRestoreNode(string @id, ErrorInfo @error)
		{
			/* managed construction */
			this._id = @id;
			this._error = @error;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// The error is formatted through ErrorInfo.ToString, so its text is nested inside; a
			// null error leaves "Error" with nothing after it.
			@result = System.String.Format("FailedRestoreNode {{Id{0}, Error{1}}}", this._id, this._error);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
