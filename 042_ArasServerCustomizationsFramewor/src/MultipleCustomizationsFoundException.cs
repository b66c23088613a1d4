/*
 * Exception type that adds nothing beyond an internal constructor taking a message.
 */
using System;

namespace Aras.Server.CustomizationsFramework.Autofac
{
  internal class MultipleCustomizationsFoundException : Exception
  {
    internal MultipleCustomizationsFoundException(string message) : base(message)
    {
    }
  }
} 
