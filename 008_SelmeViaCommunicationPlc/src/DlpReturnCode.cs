/*
 * Lists the result codes of the PLC link layer, with DLP_OK as zero for success and each other
 * value naming one failure or exit cause, from setup and thread creation to sockets, polling and
 * driver errors.
 */
namespace SelmeVia.Communication.Plc;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
public enum DlpReturnCode
{
  DLP_OK = 0,
  DLP_EXIT_FAILURE = 1,
  DLP_UNKNOWN_ERROR = 2,
  DLP_INIT_ERROR = 3,
  DLP_ARGUMENTS_ERROR = 4,
  DLP_SIGNAL_HANDLER_ERROR = 5,
  DLP_FTOK_ERROR = 6,
  DLP_MSGQ_INIT_ERROR = 7,
  DLP_REGISTRATION_FAILED = 8,
  DLP_FORK_FAILED = 9,
  DLP_DRIVER_ERROR = 10,
  DLP_MAIN_THREAD_NOT_CREATED = 11,
  DLP_MANAGEMENT_THREAD_NOT_CREATED = 12,
  DLP_DATA_THREAD_NOT_CREATED = 13,
  DLP_MANAGEMENT_THREAD_CRASHED = 14,
  DLP_DATA_THREAD_CRASHED = 15,
  DLP_MAIN_THREAD_CRASHED = 16,
  DLP_PRIME_DRIVER_ERROR = 17,
  DLP_WAKEUP_FAILED = 18,
  DLP_INVALID_PORT = 19,
  DLP_MUTEX_ERROR = 20,
  DLP_SOCKET_OPEN_ERROR = 21,
  DLP_SOCKET_UNBLOCK_ERROR = 22,
  DLP_INVALID_IP_SPECIFIED = 23,
  DLP_CONNECT_FAILED = 24,
  DLP_EPOLL_ERROR = 25,
  DLP_EPPOL_WAIT_ERROR = 26,
  DLP_SIGNAL_ERROR = 27,
  DLP_DATA_THREAD_ERROR = 28,
  DLP_MGM_THREAD_ERROR = 29,
  DLP_STANDARD_ERROR = 30,
  DLP_COM_ERROR = 31,
  DLP_EVENT_ENABLE_ERROR = 32,
  /// <summary>
  /// These last two take no explicit value, so they continue from 32 and become 33 and 34.
  /// </summary>
  DLP_USER_REQUEST_EXIT,
  DLP_PLC_RESET_ERROR,
}
