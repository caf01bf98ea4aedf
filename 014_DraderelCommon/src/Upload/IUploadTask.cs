using System;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Upload
{
    /// <summary>
    /// Write returns whether bytes were accepted. Finish and HandleException return an IUploadTask,
    /// the task to continue with.
    /// </summary>
    public interface IUploadTask : ILifecycle
    {
        bool Finished { get; }
        bool Write(int bytes);
        IUploadTask Finish(UShop uShop);
        IUploadTask HandleException(Exception e);
    }
}
