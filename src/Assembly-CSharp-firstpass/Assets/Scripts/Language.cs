/*
 * Gives each user-facing message in the language the user picked. GetMessage reads the stored
 * language index through Persistent and takes that position of the message's text array. Each
 * array lists English, Ukrainian and Russian in the order of the Languages enum, so the enum and
 * every array must stay in step. A message with no entry in the table comes back as its enum name,
 * so a missing translation shows an identifier instead of failing.
 */
using System.Collections.Generic;

namespace belvevik
{
    public static class Language
    {
        // texts by message: English, Ukrainian, Russian (the order of Languages)
        private static readonly Dictionary<Messages, string[]> m_texts = new Dictionary<Messages, string[]>
        {
            { Messages.UNKNOWN_ERROR, new[] { "Unknown error.", "Невідома помилка.", "Неизвестная ошибка." } },
            { Messages.INIT_ERROR, new[] { "The camera could not be started.", "Не вдалося запустити камеру.", "Не удалось запустить камеру." } },
            { Messages.INIT_LICENSE_ERROR_PRODUCT_TYPE_MISMATCH, new[] { "The licence key does not match this product.", "Ліцензійний ключ не відповідає цьому продукту.", "Лицензионный ключ не соответствует этому продукту." } },
            { Messages.INIT_LICENSE_ERROR_CANCELED_KEY, new[] { "The licence key has been cancelled.", "Ліцензійний ключ скасовано.", "Лицензионный ключ отменён." } },
            { Messages.INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT, new[] { "The licence could not be checked: no network. Please try again later.", "Не вдалося перевірити ліцензію: немає мережі. Спробуйте пізніше.", "Не удалось проверить лицензию: нет сети. Попробуйте позже." } },
            { Messages.INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT, new[] { "The licence could not be checked: the network is unavailable.", "Не вдалося перевірити ліцензію: мережа недоступна.", "Не удалось проверить лицензию: сеть недоступна." } },
            { Messages.INIT_LICENSE_ERROR_INVALID_KEY, new[] { "The licence key is invalid.", "Недійсний ліцензійний ключ.", "Недействительный лицензионный ключ." } },
            { Messages.INIT_LICENSE_ERROR_MISSING_KEY, new[] { "The licence key is missing.", "Відсутній ліцензійний ключ.", "Отсутствует лицензионный ключ." } },
            { Messages.AUTHORIZATION_ERROR_TITLE, new[] { "Authorization error", "Помилка авторизації", "Ошибка авторизации" } },
            { Messages.AUTHORIZATION_ERROR, new[] { "The recognition service refused access.", "Сервіс розпізнавання відмовив у доступі.", "Сервис распознавания отказал в доступе." } },
            { Messages.NETWORK_UNAVAILABLE_TITLE, new[] { "Network unavailable", "Мережа недоступна", "Сеть недоступна" } },
            { Messages.CHECK_YOUR_INTERNET_CONNECTION, new[] { "Please check your internet connection.", "Перевірте підключення до інтернету.", "Проверьте подключение к интернету." } },
            { Messages.PROJECT_SUSPENDED, new[] { "The recognition project has been suspended.", "Проєкт розпізнавання призупинено.", "Проект распознавания приостановлен." } },
            { Messages.REQUEST_TIMEOUT_TITLE, new[] { "Request timeout", "Час запиту вичерпано", "Время запроса истекло" } },
            { Messages.REQUEST_TIMEOUT, new[] { "The server took too long to answer. Please try again.", "Сервер не відповів вчасно. Спробуйте ще раз.", "Сервер не ответил вовремя. Попробуйте ещё раз." } },
            { Messages.SERVICE_UNAVAILABLE_TITLE, new[] { "Service unavailable", "Сервіс недоступний", "Сервис недоступен" } },
            { Messages.SERVICE_UNAVAILABLE, new[] { "The recognition service is unavailable. Please try again later.", "Сервіс розпізнавання недоступний. Спробуйте пізніше.", "Сервис распознавания недоступен. Попробуйте позже." } },
            { Messages.CLOCK_SYNC_ERROR_TITLE, new[] { "Clock error", "Помилка годинника", "Ошибка часов" } },
            { Messages.CLOCK_SYNC_ERROR, new[] { "Please set the correct date and time on your device.", "Встановіть правильні дату й час на пристрої.", "Установите правильные дату и время на устройстве." } },
            { Messages.UNSUPPORTED_VERSION_TITLE, new[] { "Unsupported version", "Непідтримувана версія", "Неподдерживаемая версия" } },
            { Messages.UNSUPPORTED_VERSION, new[] { "Please update the app.", "Оновіть застосунок.", "Обновите приложение." } },
            { Messages.CYMEREN_WARNING_TITLE, new[] { "Warning", "Увага", "Внимание" } },
            { Messages.LOCATION_SERVICE_WARNING, new[] { "Location services are off. Turn them on to get local content.", "Геолокацію вимкнено. Увімкніть її, щоб отримувати місцевий вміст.", "Геолокация выключена. Включите её, чтобы получать местный контент." } },
            { Messages.UNKNOWN_KONTRAMARKA_ERROR_TITLE, new[] { "Error", "Помилка", "Ошибка" } },
            { Messages.UNKNOWN_KONTRAMARKA_ERROR, new[] { "This content could not be played.", "Не вдалося відтворити цей вміст.", "Не удалось воспроизвести этот контент." } },
            { Messages.INIT_ERROR_TITLE, new[] { "Start error", "Помилка запуску", "Ошибка запуска" } },
            { Messages.EXIT, new[] { "Exit", "Вийти", "Выйти" } },
        };

        /// <summary>
        /// Reads the stored language again on every call, so a change to Persistent.LANGUAGE shows
        /// on the next message without any reload.
        /// </summary>
        public static string GetMessage(Messages message)
        {
            int language = Persistent.GetIntValue(Persistent.LANGUAGE);
            // Any stored value outside the Languages range falls back to English; e.g. a stored 3
            // or -1 gives index 0. The bounds name ENGLISH and RUSSIAN directly, so a language
            // added after RUSSIAN needs this upper bound moved as well as a new text in every
            // array.
            if (language < (int)Languages.ENGLISH || language > (int)Languages.RUSSIAN)
            {
                language = (int)Languages.ENGLISH;
            }
            string[] texts;
            // The language value indexes the array directly, so every entry must hold one text per
            // language; e.g. UKRAINIAN (1) with EXIT gives the second text, "Вийти".
            return m_texts.TryGetValue(message, out texts) ? texts[language] : message.ToString();
        }
    }
}
