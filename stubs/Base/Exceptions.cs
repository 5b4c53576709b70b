// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;

namespace Telbezo.Palplus.Base.Exceptions
{
    /// <summary>An error of the machine or its API, optionally with a message key of the terminal and its arguments.</summary>
    public class PalException : Exception
    {
        public PalException(string message)
            : this(message, null)
        {
        }

        public PalException(string message, string localizationKey, params object[] localizationArguments)
            : base(message)
        {
            LocalizationKey = localizationKey;
            LocalizationArguments = localizationArguments ?? new object[0];
        }

        public int ErrorCodeId { get; set; }

        /// <summary>The message key; null when not localized.</summary>
        public string LocalizationKey { get; }

        public object[] LocalizationArguments { get; }

        public bool IsLocalized() => LocalizationKey != null;
    }

    /// <summary>An operation could not be carried out.</summary>
    public class PalOperationFailedException : PalException
    {
        public PalOperationFailedException(string message)
            : base(message)
        {
        }

        public PalOperationFailedException(string message, string localizationKey, params object[] localizationArguments)
            : base(message, localizationKey, localizationArguments)
        {
        }
    }

    /// <summary>A resource (object, parameter, robot arm, executor) is not available.</summary>
    public class PalResourceNotAvailableException : PalException
    {
        public PalResourceNotAvailableException(string message)
            : base(message)
        {
        }

        public PalResourceNotAvailableException(string message, string localizationKey, params object[] localizationArguments)
            : base(message, localizationKey, localizationArguments)
        {
        }
    }
}
