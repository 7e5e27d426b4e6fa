/*
 * Contract for one step of exception processing, which receives the exception together with its
 * options.
 */
using System;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Contracts
{
    internal interface ISubHandler
    {
        void Handle(Exception exception, ExceptionHandlerOptions options);
    }
}
