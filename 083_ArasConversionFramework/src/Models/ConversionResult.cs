/*
 * Holds the outcome of a conversion, which is either a list of per-file results or the exception
 * that ended it. Reading Result on a failed outcome rethrows that exception wrapped, so callers
 * must check Error first or handle TargetInvocationException.
 */
using Aras.ConversionFramework.Converter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Aras.ConversionFramework.Models
{
    public class ConversionResult
    {
        private readonly List<FileConversionResult> _resultList;

        /// <summary>
        /// Both public constructors call this, so the list is never null, even for an error result.
        /// </summary>
        private ConversionResult()
        {
            _resultList = new List<FileConversionResult>();
        }

        public ConversionResult(IEnumerable<FileConversionResult> result) : this()
        {
            _resultList.AddRange(result);
        }

        public ConversionResult(Exception ex) : this()
        {
            Error = ex;
        }

        public ReadOnlyCollection<FileConversionResult> Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                // Wraps the live list in a read-only view rather than copying it.
                return new ReadOnlyCollection<FileConversionResult>(_resultList);
            }
        }

        public Exception Error { get; }

        private void RaiseExceptionIfNecessary()
        {
            // If the operation finished with an an error, raise an 
            // exception.
            if (Error != null)
                throw new TargetInvocationException(
                    "The Error property has been set by the asynchronous operation",
                    Error);
        }
    }
}
