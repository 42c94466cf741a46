namespace PointStreamRevit
{
    enum PickFailureReason
    {
        NoSketchPlane,
        UserCancelled,
        NoDocumentData,
        NoRenderer,
        NoPointCloudRenderer,
        PointMiss,
        NoPlaneFound
    }

    /// <summary>
    /// The outcome of a pick: the picked value, or why there is none.
    /// </summary>
    class PickResult<T>
    {
        private PickResult(bool succeeded, T result, PickFailureReason reason)
        {
            Succeeded = succeeded;
            Result = result;
            Reason = reason;
        }

        /// <summary>
        /// A success carries the default reason, so read Reason only when Succeeded is false.
        /// </summary>
        public static PickResult<T> Success(T result) => new PickResult<T>(true, result, default);

        public static PickResult<T> Failure(PickFailureReason reason) => new PickResult<T>(false, default, reason);

        public bool Succeeded { get; }

        /// <summary>
        /// Cancellation counts apart from failure. A cancelled pick is never Failed, so CanRetry is
        /// never true for it.
        /// </summary>
        public bool Cancelled => !Succeeded && Reason == PickFailureReason.UserCancelled;

        public bool Failed => !Succeeded && !Cancelled;

        public PickFailureReason Reason { get; }

        /// <summary>
        /// True if the user may simply pick again: the pick missed the point cloud. The other failures stay the same on every try.
        /// </summary>
        public bool CanRetry => Failed && (Reason == PickFailureReason.PointMiss || Reason == PickFailureReason.NoPlaneFound);

        public T Result { get; }
    }
}
