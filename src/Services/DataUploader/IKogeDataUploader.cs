using System;
using System.Collections.Generic;
using Ionic.Zip;

namespace WELSAREX.Web.SelfHosted.Services.DataUploader
{
    /// <summary>
    /// Интерфейс для загрузки данный на сервер
    /// </summary>
    public interface IKogeDataUploader : IDisposable
    {
        /// <summary>
        /// Метод загружает kim из архива
        /// </summary>
        void UploadKimFile(int examId);

        /// <summary>
        /// Метод проверяет загружался ли КИМ с таким же именем ранее
        /// </summary>
        void ExamAlreayLoadedCheck();

        /// <summary>
        /// Метод загружает информацию о посадочном месте и о аудитории и корпусе его нахождения
        /// </summary>
        void UploadParticipantsPlaces();
    }
    
    /// <summary>
    /// Фабрика по созданию загрузчика КИМ
    /// </summary>
    public interface IKogeDataUploaderFactory
    {
        /// <summary>
        /// Создает <see cref="IKogeDataUploader"/>
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        IKogeDataUploader Create(ICollection<ZipEntry> entries);
    }
}
