using System.IO.Ports;

namespace ARM
{
    /// <summary>
    /// Serial port variant carrying reassembly state for modem replies that arrive split across
    /// several packets.
    /// </summary>
    public class ModemSerialPort : SerialPort
    {
        public int OriginalPackSizeSize = 0;  // Размер пакета из-за которого ответ от подчиненной станции может быть разбит на пакеты.
        public int OriginalPackSize = 0;      // Размер пакета из-за которого ответ от подчиненной станции может быть разбит на пакеты. Значения получается из первых байт ответа.
        public byte[] OriginalPackSizeBuf = new byte[4]; // Буфер для пакета <12-55> 0009 для получения размера пакета из-за которого могут быть считаны байты в несколько приемов.
        /// <summary>
        /// Sized by MainVar.LengthRequesterBuf; leftover bytes from an earlier reply would mix into
        /// the next one unless cleared first.
        /// </summary>
        public byte[] MODEM_DATA = new byte[MainVar.LengthRequesterBuf]; // Буфер для суммирования пакетов в случае разбивки ответа на несколько. Обязательно обнулять перед чтением!!!
        public bool rsConnection = false;
        public bool packetReceived = false;
        public int MODEM_INDX = 0;  // Автоматическая индексация пришедших пакетов спроверкой промежутка времени между пакетами
        public bool use101;		//	Если признак класс станции МЭК 870-5-101, то будут использоваться ESC0 и EIC0
    }
}
