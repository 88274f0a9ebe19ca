using System;
using System.Security.Principal;

namespace Dalsanor.Common.Security.Impersonation
{
    /// <summary>
    /// Concrete implementation of IDisposable that allows using construct
    /// for impersonation, guaranteeing that the impersonation context
    /// is properly cleared up.
    /// </summary>
    public class ImpersonationGuard : IDisposable
    {
        private WindowsImpersonationContext _context;

        /// <summary>
        /// The guard owns the context from here on and reverts it when disposed.
        /// </summary>
        public ImpersonationGuard(WindowsImpersonationContext impersonationContext)
        {
            Arg.IsNotNull(impersonationContext, "impersonationContext");
            _context = impersonationContext;
        }

        public void Dispose()
        {
            // Undo must come before Dispose to restore the original identity; a second Dispose
            // throws because _context is then null.
            _context.Undo();
            _context.Dispose();
            _context = null;
        }
    }
}
