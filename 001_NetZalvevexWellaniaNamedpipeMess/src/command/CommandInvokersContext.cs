namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// CommandInvokersContext -- Holds the context which are the CommandInvokers that 
    /// are available inside the MessageService.
    /// </summary>
	public interface CommandInvokersContext<T> where T : proxy.CommandInvoker
	{
        /// <summary>
        /// Creates a list of CommandInvokers
        /// </summary>
        /// <returns>List of CommandInvokers</returns>
		System.Collections.Generic.IEnumerable<T> createCommandInvokers();
	}
}
