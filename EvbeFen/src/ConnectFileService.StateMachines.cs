/*
 * Each method here builds a dedicated state-machine object, gives it the owning service, a fresh
 * task builder, its arguments and a starting state of -1, and then starts it through the builder.
 * The returned task is the builder's task, so callers wait on the machine's outcome rather than on
 * the wrapper. ValidateSession is the only method here that does its own work: it checks the
 * connection mode, the handle and the current path.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

internal partial class ConnectFileService
{
	private Task ProcessDownloadAsync()
	{
		// Every wrapper keeps the same order: owner, builder, arguments, then state -1, and Start
		// comes last, so every field is set before the machine first runs.
		var machine = new ProcessDownloadStateMachine();
		machine.OwnerInstance = this;
		machine.MethodBuilder = AsyncTaskMethodBuilder.Create();
		machine.ResumeState = -1;
		// AsyncTaskMethodBuilder.Start runs the machine's first step on the calling thread before
		// this method returns.
		machine.MethodBuilder.Start(ref machine);
		// The builder creates the task, so it completes only when the machine reports a result
		// through that builder.
		return machine.MethodBuilder.Task;
	}

	/// <summary>
	/// Throws when the handle is not connected and the lookup for the current path fails. The Idle
	/// connection mode, which loads no path, skips every check.
	/// </summary>
	private void ValidateSession()
	{
		if (connectionMode == ConnectionMode.Idle)
		{
			return;
		}
		// A connected handle returns early, so the path lookup runs only for a handle that is not
		// connected.
		if (currentHandle.IsConnected())
		{
			return;
		}
		// Any nonzero lookup result counts as failure, and zero passes without error.
		if (currentHandle.FindLookup(currentPath) != 0)
		{
			throw new Exception(ResourceText.GetString(32725));
		}
	}

	private Task<string> FetchTokenAsync()
	{
		var machine = new FetchTokenStateMachine();
		machine.OwnerInstance = this;
		machine.MethodBuilder = AsyncTaskMethodBuilder<string>.Create();
		machine.ResumeState = -1;
		machine.MethodBuilder.Start(ref machine);
		return machine.MethodBuilder.Task;
	}

	private Task<byte> ReadStatusCodeAsync()
	{
		var machine = new ByteRunStateMachine();
		machine.OwnerInstance = this;
		machine.MethodBuilder = AsyncTaskMethodBuilder<byte>.Create();
		machine.ResumeState = -1;
		machine.MethodBuilder.Start(ref machine);
		return machine.MethodBuilder.Task;
	}

	private Task<FileInfoResult> GetFileInfoAsync(string fileName, CancellationToken cancellationToken)
	{
		var machine = new DownloadFilesStateMachine();
		machine.OwnerInstance = this;
		machine.MethodBuilder = AsyncTaskMethodBuilder<FileInfoResult>.Create();
		// The file name and the cancellation token travel to the machine only through these
		// fields.
		machine.RequestedFileName = fileName;
		machine.Cancellation = cancellationToken;
		machine.ResumeState = -1;
		machine.MethodBuilder.Start(ref machine);
		return machine.MethodBuilder.Task;
	}

	private Task<FileInfoResult> GetFileInfoByIdAsync(byte channel)
	{
		var machine = new GetFileInfoByIdStateMachine();
		machine.OwnerInstance = this;
		machine.MethodBuilder = AsyncTaskMethodBuilder<FileInfoResult>.Create();
		// The channel byte is the machine's only argument besides its owner.
		machine.Channel = channel;
		machine.ResumeState = -1;
		machine.MethodBuilder.Start(ref machine);
		return machine.MethodBuilder.Task;
	}

	private Task<byte[]> DownloadFileAsync(string url, string destinationPath, CancellationToken cancellationToken, DownloadProgressChangedEventHandler progressChanged)
	{
		var machine = new DownloadBytesStateMachine();
		// The machines from here on use the Owner, Builder and State fields in the same roles as
		// OwnerInstance, MethodBuilder and ResumeState above.
		machine.Owner = this;
		machine.Builder = AsyncTaskMethodBuilder<byte[]>.Create();
		machine.Url = url;
		machine.DestinationPath = destinationPath;
		machine.Token = cancellationToken;
		// The progress handler is passed through as given, with no null check in this wrapper.
		machine.ProgressHandler = progressChanged;
		machine.State = -1;
		machine.Builder.Start(ref machine);
		return machine.Builder.Task;
	}

	private Task<EvbeFen.WebApi.EcuConnectFilesDownloader.EcuConnectFileInfo> FindEcuConnectFileAsync(string fileNamePrefix, CancellationToken cancellationToken)
	{
		var machine = new FindFileInfoStateMachine();
		machine.Owner = this;
		machine.Builder = AsyncTaskMethodBuilder<EvbeFen.WebApi.EcuConnectFilesDownloader.EcuConnectFileInfo>.Create();
		machine.FileNamePrefix = fileNamePrefix;
		machine.Token = cancellationToken;
		machine.State = -1;
		machine.Builder.Start(ref machine);
		return machine.Builder.Task;
	}

	private Task UploadFlashDataAsync(byte[] data, Action<int> progress)
	{
		var machine = new UploadFlashDataStateMachine();
		machine.Owner = this;
		machine.Builder = AsyncTaskMethodBuilder.Create();
		machine.Data = data;
		machine.Progress = progress;
		machine.State = -1;
		machine.Builder.Start(ref machine);
		return machine.Builder.Task;
	}

	private Task UploadFileChunksAsync(string path, byte[] data, Action<int> progress)
	{
		// The setup matches UploadFlashDataAsync but also carries a path.
		var machine = new SaveFileStateMachine();
		machine.Owner = this;
		machine.Builder = AsyncTaskMethodBuilder.Create();
		machine.Path = path;
		machine.Data = data;
		machine.Progress = progress;
		machine.State = -1;
		machine.Builder.Start(ref machine);
		return machine.Builder.Task;
	}
}
