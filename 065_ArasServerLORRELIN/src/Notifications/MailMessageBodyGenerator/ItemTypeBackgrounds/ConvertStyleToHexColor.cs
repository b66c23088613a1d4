using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.ItemTypeBackgrounds;

/// <summary>
/// Конвертирует данные о фоне документа из формата style в hex-цвет.
/// </summary>
/// <param name="BackgroundColorStyle">Хранит в себе значения фона в формате style.</param>
internal sealed record ConvertStyleToHexColor(string BackgroundColorStyle) : IAction<string>;
