/*
 * Base for per-image annotation data: subclasses decide IsTrainable, and the type and train flag
 * can be overridden. Its Dispose(bool) only records that disposal happened, so overrides can add
 * their own cleanup.
 */
using System;

namespace Belsarel.VI.App.Common
{
    public abstract class AnnotationData : IAnnotationData, IDisposable
    {
        public abstract bool IsTrainable { get; }
        public virtual TaskType AnnotationType { get; set; }
        public virtual bool IsTrain { get; set; }

        #region IDisposable Support

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                this._disposed = true;
            }
        }

        ~AnnotationData()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
