/*
 * Builds a registry from a scanner; the constraints require that registry to hold T entries and
 * record E errors.
 */
using Exception = System.Exception;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal interface ForgedTypeAnnotationParser<RegistryType, ScannerType, T , E> where E: Exception 
			where T : ForgedType where RegistryType : ForgedTypeRegistry<T, E> where ScannerType : ForgedAnnotatedScanner
	{
		RegistryType parse(ScannerType scanner);
	}
}
