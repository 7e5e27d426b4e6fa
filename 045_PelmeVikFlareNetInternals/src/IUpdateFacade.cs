/*
 * Declares an internal contract for finding an update for a channel and user version, then getting
 * that update's setup file.
 */
using System;
using System.Threading.Tasks;
using Melranex.Common.Validation.FileSigning;
using EvriLix.Core.Functional;

namespace PelmeVik.Flare.Net.Internals
{
    internal interface IUpdateFacade
    {
        Task<Option<Update>> GetUpdate(string updateChannel, Version userVersion);
        
        /// <summary>
        /// Takes an Update, such as one from GetUpdate; an empty Option means no setup file string
        /// was produced.
        /// </summary>
        Task<Option<string>> GetSetupFile(string updateChannel, Version userVersion, Update update, CertificateInfo certificateInfo);
    }
}
