/*
 * Constructing a ServiceLocator builds one Unity container in a static field, and the static
 * accessors resolve from it. Types registered with ContainerControlledLifetimeManager each resolve
 * to one shared instance per container, while IManejoFTP is transient and is built with its
 * parameterless constructor on every resolve. A ServiceLocator must be constructed before any
 * accessor is used, and after Dispose the accessors fail until a new one is constructed.
 * Constructing again replaces the container and with it every shared instance.
 */
using System.Runtime;

using Unity;
using Unity.Injection;
using Unity.Lifetime;

using PrireBex.Infrastructure;
using DHAGeneral.FTP;
using PrireBex.Models;
using PrireBex.Services;
using PrireBex.Infrastructure.Threading;

namespace PrireBex
{
    public class ServiceLocator
    {
        #region - Propiedades
        static UnityContainer Container;
        /// <summary>
        /// True while the container is being built or torn down.
        /// </summary>
        public static bool IsDisposing { get; private set; }
        #endregion

        #region - Constructores
        public ServiceLocator()
        {
            this.InicializarContainer();
        }
        
        private void InicializarContainer()
        {
            ServiceLocator.IsDisposing = true;

            ServiceLocator.Container = new UnityContainer();
            ServiceLocator.Container.RegisterType<IServiceLoggeo, ServiceLoggeo>(new ContainerControlledLifetimeManager());
            ServiceLocator.Container.RegisterType<IServiceUpdate, ServiceUpdate>(new ContainerControlledLifetimeManager());
            ServiceLocator.Container.RegisterType<ITaskFactory, TaskFactoryWrapper>(new ContainerControlledLifetimeManager());
            ServiceLocator.Container.RegisterType<IMonitor, MonitorWrapper>(new ContainerControlledLifetimeManager());

            this.InicializandoContainer(ServiceLocator.Container);
            ServiceLocator.IsDisposing = false;
        }

        #endregion

        #region - Métodos Miembro (Públicos)
        /// <summary>
        /// Unity can also build concrete classes that were never registered, creating a new one on
        /// each resolve.
        /// </summary>
        public static T Resolver<T>()
        {
            return ServiceLocator.Container.Resolve<T>();
        }

        /// <summary>
        /// A later registration for the same interface replaces the earlier one for all future
        /// resolves.
        /// </summary>
        public void Registrar<TInterface, TImplementacion>() where TImplementacion : TInterface 
        {
            ServiceLocator.Container.RegisterType<TInterface, TImplementacion>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Every future resolve of TInterface returns this exact object.
        /// </summary>
        public void Registrar<TInterface>(TInterface Instancia) 
        {
            ServiceLocator.Container.RegisterInstance<TInterface>(Instancia);
        }


        public static IServiceLoggeo ServicioLoggeo
        {
            get
            {
                return ServiceLocator.Resolver<IServiceLoggeo>();
            }
        }
        public static IServiceUpdate ServicioUpdate
        {
            get
            {
                return ServiceLocator.Resolver<IServiceUpdate>();
            }
        }
        

        /// <summary>
        /// Disposing the container also disposes the shared instances it created. The static field
        /// then becomes null, so any Resolver call throws until a new ServiceLocator is
        /// constructed.
        /// </summary>
        public static void Dispose()
        {
            ServiceLocator.IsDisposing = true;
            if (ServiceLocator.Container != null)
            {
                ServiceLocator.Container.Dispose();
            }

            ServiceLocator.Container = null;
            ServiceLocator.IsDisposing = false;
        }

        #endregion

        #region - Métodos Miembro (Privados / Protegidos)

        /// <summary>
        /// Registers on the static field, which at this point is the same container that was passed
        /// in.
        /// </summary>
        private void InicializandoContainer(UnityContainer Container)
        {
            ServiceLocator.Container.RegisterType<InfoArchivosFTP>(new ContainerControlledLifetimeManager());
            ServiceLocator.Container.RegisterType<IManejoFTP, ManejoFTP>(new TransientLifetimeManager(), new InjectionConstructor());

            ServiceLocator.Container.RegisterType<ChequeadorTransferencia>(new ContainerControlledLifetimeManager());
            ServiceLocator.Container.RegisterType<ChequeoArchivoAbierto>(new ContainerControlledLifetimeManager());
        }


        public static IManejoFTP ManejoFTP
        {
            get
            {
                return ServiceLocator.Resolver<IManejoFTP>();
            }
        }
        public static ChequeadorTransferencia Chequeador
        {
            get
            {
                return ServiceLocator.Resolver<ChequeadorTransferencia>();
            }
        }

        public static InfoArchivosFTP DatosArchivosFTP
        {
            get
            {
                return ServiceLocator.Resolver<InfoArchivosFTP>();
            }
        }

        public static ChequeoArchivoAbierto ArchivosAbiertos
        {
            get
            {
                return ServiceLocator.Resolver<ChequeoArchivoAbierto>();
            }
        }
        #endregion

    }
}
