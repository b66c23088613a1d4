/*
 * Registers TransactionManager as ITransactionManager and DBInternal as IDatabase, one instance of
 * each per lifetime scope, so within a scope the transaction manager shares the database state;
 * then it registers this assembly's action handlers.
 */
using Autofac;
using Aras.Mediator.Autofac;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Core;

namespace Aras.Server.Database.DependencyInjection
{
    internal sealed class DatabaseModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TransactionManager>()
                .As<ITransactionManager>()
                .InstancePerLifetimeScope();

            builder.RegisterType<DBInternal>()
                .As<IDatabase>()
                .InstancePerLifetimeScope();

            builder.RegisterActionHandlers(GetType().Assembly);
        }
    }
}
