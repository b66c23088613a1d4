namespace Aras.Server.Core.Application.IdentityList
{
    /// <summary>
    /// A piece of database work an invoker runs on the database it sets: while CanExecute answers
    /// true it runs Execute, again and again when the work goes in batches.
    /// </summary>
    internal abstract class DbCommand
    {
        public InnovatorDatabase Database { get; set; }

        public abstract void Execute();

        public abstract bool CanExecute();

        public virtual bool IsBatchExecutionSupported => false;
    }
}
