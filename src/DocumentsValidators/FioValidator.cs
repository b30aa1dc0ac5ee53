/*
 * Checks one part of a full name against Cyrillic-only patterns, choosing the pattern with the
 * isSecondName flag.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для валидации ФИО учеников, родиелей.
    /// </summary>
    public class FioValidator
    {
        public bool Validate(string fioPart, bool isSecondName)
        {
            Regex testControl;

            if (isSecondName)
            {
                testControl = new Regex(SecondNameTemplate);
            }
            else
            {
                testControl = new Regex(NameSurnameTemplate);
            }

            // Null or empty input fails before the regex runs, so the {0,80} lower bound never
            // lets an empty value through; e.g. "Анна-Мария" passes and "Anna" fails.
            if (string.IsNullOrEmpty(fioPart) || !testControl.IsMatch(fioPart))
                return false;

            return true;
        }

        public string NameSurnameTemplate => @"^[а-яёА-ЯЁ -]{0,80}$";
        public string SecondNameTemplate => @"^[а-яёА-ЯЁ -]{1,80}$";
    }
}
