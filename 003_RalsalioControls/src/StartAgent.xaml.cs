/*
 * Hosts the buttons that launch the agent executable at Env.AgentPath. Go clears first, then
 * checks that the file exists; if it is missing, it shows a toast and returns without closing.
 * Otherwise it closes the host and then starts the process. Success reports whether the agent is
 * running afterwards, and Cancel sets Success to false and closes.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls;
public partial class StartAgent : UserControl {

	Logger Log = LogManager.GetCurrentClassLogger();
	public bool Success { get; set; }
	public bool Error { get; set; }

	public StartAgent() {
		InitializeComponent();
		if (!WpfUtil.IsInDesignMode) {
			this.Background = null;
		}
	}

	private void Go_Click(Object Sender, RoutedEventArgs e) {
		Commands.Clear.Execute(null, this);
		WpfUtil.DoEvents();
		Success = true;
		Error = false;
		if (!File.Exists(Env.AgentPath)) {
			Commands.Toast.Execute(
				$"Can't find {Product.Agent} ('{Env.AgentPath}'). Is Agent installed?", null);
			return;
		}

		ApplicationCommands.Close.Execute(null, this);

		// BeginInvoke queues the launch, so it runs only after the close command has finished.
		this.Dispatcher.BeginInvoke(new Action(() => {
			Process.Start(Env.AgentPath);
			AppUtil.Agent.CheckForInstances();
			this.Success = AppUtil.Agent.IsRunning;
		}));
	}

	private void Cancel_Click(object sender, RoutedEventArgs e) {
		this.Success = false;
		ApplicationCommands.Close.Execute(null, this);
	}
}
