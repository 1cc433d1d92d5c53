/*
 * Holds serial port settings as nullable fields, where null means a value left unspecified.
 * According to ISerialPort, ChangeComParams changes only the non-null ones.
 */
namespace SelmeVia.Communication
{
    /// <summary>
    /// 通信ポートのパラメータを保持するフィールドの集まり。
    /// </summary>
    public class SerialPortParams
    {
        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public SerialPortParams()
        {
        }

        /// <summary>
        /// パラメータを指定して作る方法。
        /// </summary>
        /// <param name="baudrate">ボーレート。</param>
        /// <param name="parity">パリティ。</param>
        /// <param name="databits">データビット。</param>
        /// <param name="stopbits">ストップビット。</param>
        public SerialPortParams(int? baudrate, string parity, int? databits, string stopbits)
        {
            this.Baudrate = baudrate;
            this.Parity = parity;
            this.DataBits = databits;
            this.StopBits = stopbits;
        }

        /// <summary>
        /// 他のインスタンスをコピーして作る方法。
        /// </summary>
        public SerialPortParams(SerialPortParams source)
        {
            // Copies field by field and needs a non-null source. Because the fields are nullable
            // value types or immutable strings, the copy shares nothing changeable with the
            // source.
            this.Baudrate = source.Baudrate;
            this.Parity = source.Parity;
            this.DataBits = source.DataBits;
            this.StopBits = source.StopBits;
        }

        /// <summary>
        /// Parity and StopBits are plain strings, and nothing here checks any of the values.
        /// </summary>
        public int? Baudrate;
        public string Parity;
        public int? DataBits;
        public string StopBits;
    }
}
