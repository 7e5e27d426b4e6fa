/*
 * Lets every response through unchanged, but on a 401 first publishes a UserUnauthenticatedMessage
 * through MediatR.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Shared.Services.ApiClient.Handlers
{
    internal class UnauthorizedHandler : DelegatingHandler
    {
        private readonly IMediator _mediator;

        public UnauthorizedHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            // Awaited, so the 401 response is returned only once publishing completes; the
            // request's token is passed on to it.
            await _mediator.Publish(new UserUnauthenticatedMessage(), cancellationToken);
            
            return response;
        }
    }
}
