using System.Runtime.CompilerServices;

// The conversion activities read the caller's token from IInnovatorContext.TokenValidationInfo.
[assembly: InternalsVisibleTo("Aras.Server.Conversion.Activities")]
