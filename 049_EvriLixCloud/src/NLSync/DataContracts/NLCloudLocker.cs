using System;
using Newtonsoft.Json;
using EvriLix.Cloud.Enums;

namespace EvriLix.Cloud.NLSync.DataContracts
{
	/// <summary>
	/// Talleto in the root listing. Instruction is null when the reply has none.
	/// </summary>
	public class NLCloudLocker
	{
		[JsonProperty("id")]
		public Guid Id { get; set; }
		
		[JsonProperty("instruction")]
		public InstructionEnum? Instruction { get; set; }
		
		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
