/*
 * Carries a toast's message, info-bar status and action text.
 */
using System;

namespace Ralsalio.Controls;

public class ToastParameter {
	public string Message { get; set; }
	public InfoBarStatus InfoBarStatus { get; set; }
	public string Action { get; set; }
}
