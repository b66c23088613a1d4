/*
 * Checks the LORRELIN license through the license manager. It throws when the license is not
 * valid, and does nothing otherwise.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager;
internal sealed record EnsureConsumeLicense() : IAction;

internal sealed class EnsureConsumeLicenseHandler : IActionHandler<EnsureConsumeLicense>
{
    private readonly ILorrelinLicenseManager _lorrelinLicenseManager;
    private readonly IErrorLookup _errorLookup;

    public EnsureConsumeLicenseHandler(ILorrelinLicenseManager lorrelinLicenseManager, IErrorLookup errorLookup)
    {
        _lorrelinLicenseManager = lorrelinLicenseManager;
        _errorLookup = errorLookup;
    }

    public void Invoke(EnsureConsumeLicense action)
    {
        LorrelinLicenseInfo info = _lorrelinLicenseManager.GetLicenseInfo();
        // The thrown error pairs a looked-up message with the manager's own fail reason.
        if (!info.IsValid)
            throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_FailedToConsumeLicense"), info.FailReason);
    }
}
