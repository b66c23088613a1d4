using System;
using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>Makes a server exception of the given type, its message looked up under the type's name.</summary>
	public static class ServerExceptionFactory
	{
		public static InnovatorServerException Create(IErrorLookup errorLookup, Type exceptionType)
		{
			return (InnovatorServerException)Activator.CreateInstance(exceptionType, errorLookup.Lookup(exceptionType.Name));
		}

		/// <summary>The message names the item the error is about.</summary>
		public static InnovatorServerException Create(IErrorLookup errorLookup, Type exceptionType, FailedItemDetails details, IGetItem getItem)
		{
			return (InnovatorServerException)Activator.CreateInstance(exceptionType,
				errorLookup.Lookup(exceptionType.Name, details.ItemTypeName, details.Criteria));
		}
	}

	/// <summary>The item has no lifecycle state, so it cannot be promoted.</summary>
	public class CurrentStateIsNullException : InnovatorServerException
	{
		public CurrentStateIsNullException(string message) : base(message)
		{
		}
	}

	/// <summary>The current user lacks the rights the operation needs.</summary>
	public class InsufficientPermissionsException : InnovatorServerException
	{
		public InsufficientPermissionsException(string message) : base(message)
		{
		}

		public static InsufficientPermissionsException Create(IErrorLookup errorLookup)
		{
			return new InsufficientPermissionsException(errorLookup.Lookup("InsufficientPermissions"));
		}

		/// <summary>The message names the permission, the item type and the item ids.</summary>
		public static InsufficientPermissionsException Create(IErrorLookup errorLookup, FailedPermissionDetails details)
		{
			return new InsufficientPermissionsException(errorLookup.Lookup("InsufficientPermissions", details.PermissionType, details.ItemTypeName, string.Join(",", details.Ids)));
		}
	}

	/// <summary>An item's effective date lies before the date the state change allows.</summary>
	public class InvalidEffectiveDateValueException : InnovatorServerException
	{
		public enum FailureReason
		{
			/// <summary>The effective date must be after the release date.</summary>
			ShouldBeGreater,
			/// <summary>The effective date must be today or later.</summary>
			ShouldBeGreaterOrEqualsCurrent,
		}

		public InvalidEffectiveDateValueException(string message, FailureReason reason) : base(message)
		{
			Reason = reason;
		}

		public FailureReason Reason { get; }

		/// <summary>The date is shown in the session's locale.</summary>
		public static InvalidEffectiveDateValueException Create(IErrorLookup errorLookup, FailureReason reason, DateTime effectiveDate,
			FailedItemDetails details, ISessionI18nContext context)
		{
			var culture = string.IsNullOrEmpty(context?.GetLocale()) ? CultureInfo.InvariantCulture : new CultureInfo(context.GetLocale());
			return new InvalidEffectiveDateValueException(
				errorLookup.Lookup("InvalidEffectiveDateValue_" + reason, details.ItemTypeName, details.Criteria, effectiveDate.ToString(culture)),
				reason);
		}
	}
}
