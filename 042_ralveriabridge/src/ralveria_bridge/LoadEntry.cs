/*
 * Pairs a node UUID with the ErrorInfo from loading it, both set once in the constructor.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class LoadEntry
	{
/* private data members */
		private string @_nodeUuid;
		private ErrorInfo @_error;

/* public properties */
		public string @NodeUuid
		{
			get
			{
				return (this._nodeUuid);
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
		public LoadEntry(string @nodeUuid, ErrorInfo @error)
		{
			/* managed construction */
			this._nodeUuid = @nodeUuid;
			this._error = @error;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// A null error formats as empty, so an entry with no error reads "LoadEntry
			// {NodeUuidn1, Error}" for UUID "n1".
			@result = System.String.Format("LoadEntry {{NodeUuid{0}, Error{1}}}", this._nodeUuid, this._error);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
