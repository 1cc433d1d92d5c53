namespace SelmeVia.Communication.Plc
{
	/// <summary>
	/// Thread states.
	/// </summary>
	public enum ThreadState
    {
		/// <summary>
		/// Members take the implicit values 0, 1 and 2 in declaration order. Reordering them or
		/// inserting a member changes any stored or compared integer.
		/// </summary>
		TH_INIT,/* 0 */	
		/// <summary>
		/// The comments next to each member must be kept in step with their positions.
		/// </summary>
		TH_RUN,/* 1 */	
		/// <summary>
		/// This is the last value; no member marks an error.
		/// </summary>
		TH_END /* 2 */
    }
    /// <summary>
    /// The implicit values are 0 to 3, so ST_IDLE is also the default value of an uninitialised
    /// field of this type.
    /// </summary>
    public enum thread_statuses
    {
		/* Standard return values. */

		/* Idle. This status is set after initialization, before starting a thread. */
		ST_IDLE,    /* 0 */

		/* Running. This status is set when called to start a thread function. */
		ST_RUNNING, /* 1 */

		/* Finished. This status is set after successful completion of a thread function. */
		ST_FINISHED,/* 2 */

		/* Error. This status is set after completion of a thread function with an error. */
		ST_ERROR    /* 3 */
    }
}
