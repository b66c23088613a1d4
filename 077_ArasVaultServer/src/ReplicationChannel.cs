using System.Threading.Channels;

namespace Aras.Vault.Server;

// Singleton intended for the queueing items to be processed by the background service
internal sealed class ReplicationChannel
{
	/// <summary>
	/// An unbounded queue never blocks or rejects writers, so its memory use grows while the single
	/// reader falls behind.
	/// </summary>
	private readonly Channel<ReplicationWorkItem> _channel = Channel.CreateUnbounded<ReplicationWorkItem>(
		new UnboundedChannelOptions
		{
			AllowSynchronousContinuations = false,
			SingleReader = true,
			SingleWriter = false
		});

	public ChannelReader<ReplicationWorkItem> Reader => _channel.Reader;
	public ChannelWriter<ReplicationWorkItem> Writer => _channel.Writer;
}
