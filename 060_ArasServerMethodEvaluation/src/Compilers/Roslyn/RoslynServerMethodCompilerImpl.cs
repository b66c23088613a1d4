/*
 * Compiles a server method through a Roslyn compiler built from the options. When a shared
 * distributed cache is configured, successful results are stored in it as protobuf bytes. Compile
 * first looks up the cache under a key built from the database and the assembly info.
 * CompileMethod turns the options into a payload, then a compiler, then a result.
 */
using System;
using System.IO;
using Aras.Server.Core;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;
using Microsoft.Extensions.Caching.Distributed;
using ProtoBuf;

namespace Aras.Server.MethodEvaluation.Compilers.Roslyn
{
  internal class RoslynServerMethodCompilerImpl : IServerMethodCompilerImpl
  {
    private readonly IDatabase _database;
    private readonly ServerMethodCompilerOptions _options;
    private readonly IDistributedCache _cache;
    private readonly IRoslynCompilerFactory _roslynCompilerFactory;

    public RoslynServerMethodCompilerImpl(
      IRoslynCompilerFactory roslynCompilerFactory,
      IDistributedCache cache,
      IDatabase database,
      ServerMethodCompilerOptions options
    )
    {
      _cache = cache;
      _database = database;
      _options = options;
      _roslynCompilerFactory = roslynCompilerFactory;
    }

    public ServerMethodCompilationResult Compile(ServerMethodCompilationOptions options)
    {
      // With the in-process MemoryDistributedCache, or with assembly caching turned off, every
      // call compiles afresh and nothing is stored.
      if (_cache is MemoryDistributedCache || !_options.CacheMethodAssemblies)
      {
        return CompileMethod(options);
      }

      // The key combines the database id, method config hash sum, type name, method type and
      // interface name; a change in any of them gives a new entry.
      var key = $"ASSEMBLY#{_database.Id}#{options.AssemblyInfo.MethodConfigHashSum}#{options.AssemblyInfo.TypeName}#{options.AssemblyInfo.MethodType}#{options.AssemblyInfo.InterfaceName}";

      if (_cache.Get(key) is { } cachedValue)
      {
        return Serializer.Deserialize<ServerMethodCompilationResult>(cachedValue.AsSpan());
      }

      var compilationResult = CompileMethod(options);

      // Failed results are not cached, so a failing method is compiled again on the next request.
      if (compilationResult.Success)
      {
        CacheResult(key, compilationResult);
      }

      return compilationResult;
    }

    private ServerMethodCompilationResult CompileMethod(ServerMethodCompilationOptions options)
    {
      var payload = RoslynCompilationPayloadBuilder.CreatePayload(options);
      var compiler = _roslynCompilerFactory.Create(payload);
      var roslynCompilationResult = compiler.Compile();
      return new ServerMethodCompilationResult(roslynCompilationResult);
    }

    private void CacheResult(string key, ServerMethodCompilationResult compilationResult)
    {
      using (var memoryStream = new MemoryStream())
      {
        Serializer.Serialize(memoryStream, compilationResult);

        // Sliding expiration keeps an entry alive for as long as it is read again within the
        // configured interval.
        _cache.Set(key, memoryStream.ToArray(), new DistributedCacheEntryOptions
        {
          SlidingExpiration = _options.MethodAssembliesCacheExpiration,
        });
      }
    }
  }
}
