using System;

using Aras.Vault.Server.Utils;

namespace Aras.Vault.Server;

/// <summary>Options for operations involving Vault files.</summary>
internal record VaultFileOptions
{
    /// <summary>Gets the name of the database containing the relevant file.</summary>
    /// <exception cref="ArgumentException"><paramref name="value"/> must exists and be a valid file component path.</exception>
    public required string DbName
    {
    	get => _dbName;
        // The check runs in the init accessor, so an invalid name throws during initialization or
        // a with expression that sets it.
        init => _dbName = VaultServer.CheckFilePathComponent(nameof(DbName), value);
    }
    
    /// <summary>
    /// Backing field lets the init accessor store only checked values.
    /// </summary>
    private string _dbName;


    /// <summary>Gets the ID of the relevant file.</summary>
    /// <exception cref="ArgumentException"><paramref name="value"/> must exist, and must not contain invalid characters.</exception>    
    public required string FileId
    {
    	get => _fileId;
        init => _fileId = Utils.Utils.CheckIfIdIsValid(value);
    }

    private string _fileId;


    /// <summary>Gets the name of the relevant file.</summary>
    /// <exception cref="ArgumentException"><paramref name="value"/> must be a valid file component path.</exception> 
    public string FileName
    {
    	get => _fileName;
        // Null is stored as is without validation; only a non-null name must pass the
        // path-component check.
        init => _fileName = value == null ? null : VaultServer.CheckFilePathComponent(nameof(FileName), value);
    }

    private string _fileName;


    /// <summary>Gets the ID of the transaction associated with the relevant file.</summary>
    /// <exception cref="ArgumentException"><paramref name="value"/> must not contain invalid characters.</exception>
    public string TransactionId
    {
    	get => _transactionId;
        // Null skips the ID check, so a missing transaction stays null; any other value must pass
        // it.
        init => _transactionId = value == null ? null : Utils.Utils.CheckIfIdIsValid(value);
    }

    private string _transactionId;


    /// <summary>Deconstructs this object into its member values.</summary>
    /// <remarks>
    /// The members of this object will be accessed in the order the parameters 
    /// are specified.
    /// </remarks>
    /// <param name="dbName">The database name.</param>
    /// <param name="fileId">The file ID.</param>
    /// <param name="fileName">The file name.</param>
    /// <param name="transactionId">The transaction ID.</param>
    internal void Deconstruct(out string dbName, out string fileId, out string fileName, out string transactionId)
    {
        dbName = DbName;
        fileId = FileId;
        fileName = FileName;
        transactionId = TransactionId;
    }
}
