using System;
using System.Collections.Generic;
using WELSAREX.Web.SelfHosted.Services.Act;
using Ionic.Zip;

namespace WELSAREX.Web.SelfHosted.Services
{
    /// <summary>
    /// Интерфейс для импорта спецификаций
    /// </summary>
    public interface ISpecificationImporter
    {
        /// <summary>
        /// Проверяет спецификации и вносит изменения в БД на основе нововведений в спецификации
        /// </summary>
        void Run(ICollection<ZipEntry> zipEntries, DateTime examDate);

        /// <summary>
        /// Создает отчет для выдачи
        /// </summary>
        ActReport CreateReport();
    }
}
