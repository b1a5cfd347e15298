/*
 * Runs startup checks and setup for the WPF application. The static constructor exits the process
 * if physical memory is reported as insufficient or if another process has this program's entry
 * module name, then initializes the MVVM Light dispatcher helper. OnStartup registers the global
 * exception and session-ending handlers, runs the new-version check and creates three windows.
 * Both unhandled-exception handlers log the error, wait five seconds, start the manual updater and
 * exit with code 1.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using vFrmFact.Services;
using vFrmFact.Infrastructure;
using GalaSoft.MvvmLight.Threading;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace vFrmFact
{
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Runs once, before the first use of App, so these checks happen before OnStartup.
		/// </summary>
		static App()
		{
			ServiceUpdate.getInstancia();

			try
			{
				if (Ambiente.Hardware.MemoriaFisicaInsuficiente)
				{
                    ServiceLoggeo.getInstancia().LoggearError("Memoria ram Insuficiente (por debajo de " + Ambiente.Hardware.MemoriaRamFisicaLibre + ")");
					Environment.Exit(1);
				}

				//CHEQUEAR QUE NO HAYA OTRA INSTANCIA DE ESTE PROCESO CORRIENDO

				string mod = Assembly.GetEntryAssembly().ManifestModule.Name;
				// Strips the extension, for example "vFrmFact.exe" becomes "vFrmFact", because
				// GetProcessesByName expects names without one.
				mod = mod.Substring(0, mod.LastIndexOf('.'));

				Process[] apps;

				apps = Process.GetProcessesByName(mod);

				// The list includes this process, so more than one entry means another instance is
				// already running.
				if (apps.Length > 1)
				{
					Environment.Exit(1);
				}
			}
			catch (Exception e)
			{
				// A failure in these checks is only logged, and startup continues.
				ServiceLoggeo.getInstancia().LoggearError("Error al cargar los paramatros de inicio!", e);
			}

			try
			{
				DispatcherHelper.Initialize();
			}
			catch (Exception e)
			{
                ServiceLoggeo.getInstancia().LoggearError("Error al cargar la grafica", e);
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
			Current.SessionEnding += new SessionEndingCancelEventHandler(Current_SessionEnding);

			// Setting the variable at process scope also passes it to any child processes started
			// later.
			Environment.SetEnvironmentVariable("windir", Environment.GetEnvironmentVariable("SystemRoot"));

			
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			ServiceUpdate.getInstancia().VerificarNuevaVersionVFPROGUP();

			

			base.OnStartup(e);

			MainWindowRapidoRenglon win = new MainWindowRapidoRenglon();

			MainWindowRapidoBrdDer winDer = new MainWindowRapidoBrdDer();
			  
			MainWindow mainWindow = new MainWindow();

            ServiceLoggeo.getInstancia().LoggearInformacion("Inicio la ejecucion de vFrmFact.");
		}

		private void Current_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e)
		{
			// Errors are swallowed so that writing the "FIN" markers never interrupts the session
			// ending.
			try
			{
                if (Ambiente.EsServidor)
				{
					File.WriteAllText(@"H:\PFISCAL\PFISFINL", "FIN");
				}

				File.WriteAllText(@"C:\JHA\PFISFINL", "FIN");
			}

			catch { }
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			if (e.Exception != null)
			{
				ServiceLoggeo.getInstancia().LoggearError(e.Exception);
			}

			// This five-second pause comes after logging and before the updater starts.
			Thread.Sleep(5000);
            ServiceUpdate serviceUpdate = ServiceUpdate.getInstancia();

            serviceUpdate.LlamarActualizadorManual();
			Environment.Exit(1);
			e.Handled = true;
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (e.ExceptionObject is Exception)
			{
				ServiceLoggeo.getInstancia().LoggearError((Exception)e.ExceptionObject);
			}

			Thread.Sleep(5000);
            ServiceUpdate serviceUpdate = ServiceUpdate.getInstancia();

            serviceUpdate.LlamarActualizadorManual();
			Environment.Exit(1);

		}
	}
}
