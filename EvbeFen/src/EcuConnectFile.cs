// The other generation's name for a file record of the ECU connect file service (id, name, path,
// size, date and hash, read from the same XML): the same class as EcuConnectFileInfo.
global using EcuConnectFile = EvbeFen.WebApi.EcuConnectFilesDownloader.EcuConnectFileInfo;
