/*
 * Creates a KogeDataUploader for each batch of zip entries. ActivatorUtilities resolves the
 * constructor's other parameters from the service provider and passes the given entry collection
 * as an extra argument, so the uploader type does not need its own registration.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using Microsoft.Extensions.DependencyInjection;

namespace WELSAREX.Web.SelfHosted.Services.DataUploader
{
    public sealed class KogeDataUploaderFactory : IKogeDataUploaderFactory
    {
        private readonly IServiceProvider _sp;
        public KogeDataUploaderFactory(IServiceProvider sp)
        {
            _sp = sp;
        }
        
        public IKogeDataUploader Create(ICollection<ZipEntry> entries)
        {
            return ActivatorUtilities.CreateInstance<KogeDataUploader>(_sp, entries);
        }
    }
}
