/*
 * Abstract base for cloud operations. Subclasses implement Run with untyped parameters. They can
 * resolve other ICloudRequestService implementations through the injected IInstanceLoader, either
 * by EventEnum value or by concrete type, to chain operations.
 */
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Languages;
using Strings = EvriLix.Data.Languages.Strings;

namespace EvriLix.Cloud.Handlers
{
	public abstract class CloudOperationHandler : ICloudRequestService
	{
		private readonly IInstanceLoader _instanceLoader;

		public CloudOperationHandler(IInstanceLoader instanceLoader)
		{
			_instanceLoader = instanceLoader;
		}

		/// <summary>
		/// Each subclass casts the params array itself; nothing here checks the count or types of
		/// the arguments.
		/// </summary>
		public abstract Task<Result> Run(params object[] parameters);

		protected ICloudRequestService GetHandler(EventEnum value)
		{
			return _instanceLoader.GetInstance<ICloudRequestService>(value);
		}

		protected ICloudRequestService GetHandler(System.Type classType)
		{
			return _instanceLoader.GetInstance<ICloudRequestService>(classType);
		}
	}
}
