/*
 * Registers the jobs services with Autofac: the action handlers of this assembly, one shared
 * message bus for job queue messages, the background job hosted service, and the discovery
 * document factory and scheduler implementations behind their interfaces. The bus is the only
 * registration marked SingleInstance, so every component that resolves it gets the same channel.
 * The other registrations use Autofac's default of a new instance per resolution.
 */
using System.Reflection;
using Aras.Mediator.Autofac;
using Aras.Server.Jobs.BackgroundService;
using Aras.Server.Jobs.BackgroundService.ServerConnectionFactory.DiscoveryDocumentFactory;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Daily;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyNumberedDay;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.MonthlyRelativeDay;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation.Weekly;
using Aras.Server.Jobs.ScheduledJobQueue;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Autofac;
using Microsoft.Extensions.Hosting;

namespace Aras.Server.Jobs
{
    /// <summary> Autofac module for IOM.dll jobs services. </summary>
    internal sealed class ArasJobsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // GetType().Assembly is the assembly that contains this module, so the jobs assembly
            // is what RegisterActionHandlers receives rather than the caller's assembly.
            Assembly executingAssembly = GetType().Assembly;
            builder.RegisterActionHandlers(executingAssembly);

            // Singleton lifetime matters here: a bus created per resolution would give each
            // publisher and consumer its own channel, and published messages would never reach
            // subscribers.
            builder.RegisterType<MessageBus<QueueMessage<JobMessage>, JobMessage>>()
                   .As<IMessageBus<QueueMessage<JobMessage>, JobMessage>>()
                   .SingleInstance();

            builder.RegisterType<BackgroundJobService>().As<IHostedService>();
            builder.RegisterType<DiscoveryDocumentProviderFactory>().As<IDiscoveryDocumentProviderFactory>();
            builder.RegisterType<DailyScheduler>().As<IDailyScheduler>();
            builder.RegisterType<WeeklyScheduler>().As<IWeeklyScheduler>();
            builder.RegisterType<MonthlyRelativeDayScheduler>().As<IMonthlyRelativeDayScheduler>();
            builder.RegisterType<MonthlyNumberedDayScheduler>().As<IMonthlyNumberedDayScheduler>();
            builder.RegisterType<RecurringJobExecutionScheduler>().As<IRecurringJobExecutionScheduler>();
        }
    }
}
