namespace DrasaLix.Client;

public class FileSaverClientOptions
{
    /// <summary>
    /// Default configuration section, overridable in AddFileSaverClient.
    /// </summary>
    public const string SectionName = "FileSaverClient";

    /// <summary>
    /// Абсолютный адрес FileSaver.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;

    /// <summary>
    /// Синхронные запросы FileSaver короткие: загрузка статусов и ссылок на чтение.
    /// При сбое клиент возвращает пустой набор файлов (ссылки не отдают), не роняя ответ.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);
}
