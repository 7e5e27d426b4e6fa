/*
 * Holds three strings, an active node id, a conflicting node id and a conflicting path, fixed at
 * construction and read through getters.
 */
using System;

namespace ralveria_bridge
{
	[Serializable()]
	public class ConflictingPairs
	{
/* private data members */
		private string @_activeNodeId;
		private string @_conflictingNodeId;
		private string @_conflictingPath;

/* public properties */
		public string @ActiveNodeId
		{
			get
			{
				return (this._activeNodeId);
			}
		}
		public string @ConflictingNodeId
		{
			get
			{
				return (this._conflictingNodeId);
			}
		}
		public string @ConflictingPath
		{
			get
			{
				return (this._conflictingPath);
			}
		}

/* public constructors */
		public ConflictingPairs(string @activeNodeId, string @conflictingNodeId, string @conflictingPath)
		{
			/* managed construction */
			this._activeNodeId = @activeNodeId;
			this._conflictingNodeId = @conflictingNodeId;
			this._conflictingPath = @conflictingPath;
		}


/* public methods */
		public override string ToString()
		{
			System.String @result;
			// Values follow their names with no separator, so ids "a" and "b" with path "/x" give
			// "ConflictingPairs {ActiveNodeIda, ConflictingNodeIdb, ConflictingPath/x}".
			@result = System.String.Format("ConflictingPairs {{ActiveNodeId{0}, ConflictingNodeId{1}, ConflictingPath{2}}}", this._activeNodeId, this._conflictingNodeId, this._conflictingPath);

			GC.KeepAlive(this);
			return (@result);
		}
	}
}
