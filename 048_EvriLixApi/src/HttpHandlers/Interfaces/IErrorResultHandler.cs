/*
 * Contract for turning a failed HTTP response into a Result, with or without a typed value.
 */
using System.Net.Http;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Api.HttpHandlers.Interfaces
{
	public interface IErrorResultHandler
	{
		Task<Result<T>> HandleError<T>(HttpResponseMessage response);
		Task<Result> HandleError(HttpResponseMessage response);
	}
}
