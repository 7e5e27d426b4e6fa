/*
 * Runs a supplied callback when the object is disposed explicitly, using Autofac's Disposable base
 * for the dispose pattern.
 */
using System;
using Autofac.Util;

namespace EvriLix.Ioc.Utils {
    public class DisposableAction : Disposable {
        public DisposableAction(Action action) {
            Action = action;
        }

        private Action Action { get; }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            if (disposing) {
                Action.Invoke();
            }
        }
    }
}
