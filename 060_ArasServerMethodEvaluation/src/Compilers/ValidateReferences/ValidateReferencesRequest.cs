using System.Collections.Generic;

namespace Aras.Server.MethodEvaluation.Compilers.ValidateReferences;

/// <summary>
///     Запрос на проверку зависимостей
/// </summary>
/// <param name="ReferencesPaths">Абсолютные пути к зависимостям</param>
internal record ValidateReferencesRequest(IReadOnlyCollection<string> ReferencesPaths);
