// The other generation's name for the progress callback (a message and its percentage or step):
// the same delegate as LogMessageHandler.
global using ProgressCallback = LogMessageHandler;
