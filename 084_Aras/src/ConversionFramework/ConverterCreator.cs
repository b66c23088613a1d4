/*
 * Creates converters by name. The name is looked up in the ConversionServer configuration's
 * converter list, the matching type name is resolved with Type.GetType, and an instance is made
 * through its parameterless constructor.
 */
using System;
using System.Runtime.Loader;
using System.Linq;
using System.IO;
using System.Globalization;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.ConversionServer.Configuration;

namespace Aras.ConversionFramework
{
    internal static class ConverterCreator
    {
        static ConverterCreator()
        {
            //Because custom assemblies may not have a unnamed entry assembly defined in deps.json file
            //we need to resolve dependent libraries manually.
            AssemblyLoadContext.Default.Resolving += (context, assembly) =>
            {
                // Runs when default resolution fails: the assembly's simple name plus ".dll" is
                // loaded from the application base directory, so Foo.Bar becomes Foo.Bar.dll
                // there.
                var asmPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly.Name + ".dll");
                return context.LoadFromAssemblyPath(asmPath);
            };
        }

        internal static IConverter Create(string typeKey)
        {
            var type = GetType(typeKey);
            if (type == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Custom '{0}' converter Type wasn't created.", typeKey));
            }
            // Type.GetType returns null for an unresolvable name, which the check above turns into
            // an InvalidOperationException.
            return (IConverter)Activator.CreateInstance(type);
        }

        private static Type GetType(string converterName)
        {
            var configConverterSection = (ConversionServerConfigurationSection)ConversionConfigurationManager.GetInstance().GetConverterConfiguration().GetSection("ConversionServer");
            // SingleOrDefault throws if two converters share this name; no match yields null,
            // which the next check reports as missing configuration.
            var converterTypeName = configConverterSection.Converters.Where(converter => (converter.Name == converterName)).Select(converter => converter.Type).SingleOrDefault();
            if (string.IsNullOrEmpty(converterTypeName))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} converter is not specified in config file", converterName));
            }
            var convType = Type.GetType(converterTypeName);
            return convType;
        }
    }
}
