/*
 * Opens a file path or URL with the operating system's default application; neither method waits
 * for the process, so both return a completed task.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using LcInterfaces;

namespace AlvaNor.Services
{
	/// <summary>
	/// Opens a URL and/or file for better support in development
	/// </summary>
	internal class DesktopLauncherService : ILauncherService
	{
		public bool CanOpenFiles => true;
		public Task OpenFileAsync(string filePath)
		{
			// Shell execution lets a document or URL start, not only an executable.
			var psi = new ProcessStartInfo(filePath)
			{	UseShellExecute = true };
			var process = new Process
			{ StartInfo = psi };
			process.Start();
			return Task.CompletedTask;
		}
		public Task OpenUrlAsync(string url)
		{
			var psi = new ProcessStartInfo(url)
			{ UseShellExecute = true };
			var process = new Process
			{ StartInfo = psi };
			process.Start();
			return Task.CompletedTask;
		}
	}
}
