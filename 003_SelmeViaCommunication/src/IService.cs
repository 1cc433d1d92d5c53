using System.Text;
using System.Collections.Specialized;

namespace SelmeVia.Communication
{
    //=============================================
    // 通信部の機能に関するインタフェース
    // Interfaces for features of communication part.
    //=============================================

    /// <summary>
    /// HTTPサービスとして使うことを約束する。
    /// </summary>
    public interface IHttpService
    {
        /// <summary>
        /// HOST値を作る。
        /// </summary>
        /// <returns>HOST値。</returns>
        string CreateHttpHost();
    }

    /// <summary>
    /// HTTPレイヤーを処理するサービスとして使うことを約束する。
    /// </summary>
    public interface IHandledHttpService
    {
        /// <summary>
        /// リクエストを発行する直前にリクエスト状態にセットする。
        /// </summary>
        /// <param name="localUri">相対パスのUri。</param>
        /// <param name="method">"GET", "POST"などのHTTPメソッド。</param>
        /// <param name="headers">リクエストに付けるHTTPヘッダ。</param>
        void PrepareRequest(string localUri, string method, NameValueCollection headers);

        /// <summary>
        /// 返事のデコードに使うEncodingを取得する。
        /// </summary>
        System.Text.Encoding GetResponseEncoding();

        /// <summary>
        /// 全体の受信テキストを解析し、必要情報を切り出す。
        /// レスポンスコードのみ、エンドマークに反応してfalse返しも可。
        /// </summary>
        /// <param name="data">テキスト受信バッファ。</param>
        /// <returns>受信完了ならtrue。</returns>
        bool WaitForHttpResponse(ByteBuffer data);
    }

    /// <summary>
    /// 通信ポートのインタフェース
    /// </summary>
    public interface ISerialPort
    {
        /// <summary>
        /// 現在使用している通信パラメータを取得する。
        /// </summary>
        /// <returns>現在のパラメータのコピー。</returns>
        SerialPortParams GetComParams();

        /// <summary>
        /// 通信パラメータを変更する。
        /// null以外を指定したプロパティが変更される。
        /// </summary>
        /// <param name="comParams">変更後のパラメータ。</param>
        /// <param name="cancelToken">中断指示。</param>
        void ChangeComParams(SerialPortParams comParams, System.Threading.CancellationToken cancelToken);

        /// <summary>
        /// 通信パラメータを変更する。
        /// </summary>
        /// <param name="baudrate">ボーレート。</param>
        /// <param name="cancelToken">中断指示。</param>
        bool ChangeBaudrate(int baudrate, System.Threading.CancellationToken cancelToken);

        /// <summary>
        /// 通信パラメータを変更する。
        /// </summary>
        /// <param name="parity">パリティ。</param>
        /// <param name="cancelToken">中断指示。</param>
        bool ChangeParity(string parity, System.Threading.CancellationToken cancelToken);

        /// <summary>
        /// 通信パラメータを変更する。
        /// </summary>
        /// <param name="dataBits">データビット。</param>
        /// <param name="cancelToken">中断指示。</param>
        bool ChangeDataBits(int dataBits, System.Threading.CancellationToken cancelToken);

        /// <summary>
        /// 通信パラメータを変更する。
        /// </summary>
        /// <param name="stopBits">ストップビット。</param>
        /// <param name="cancelToken">中断指示。</param>
        bool ChangeStopBits(string stopBits, System.Threading.CancellationToken cancelToken);

        /// <summary>
        /// DTR信号線を指定した状態に設定する。
        /// </summary>
        /// <param name="dtr">DTR設定値。</param>
        void SetDtr(bool dtr);

        /// <summary>
        /// RTS信号線を指定した状態に設定する。
        /// </summary>
        /// <param name="rts">RTS設定値。</param>
        void SetRts(bool rts);
    }
}
