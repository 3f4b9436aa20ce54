namespace CloudService
{
    /// <summary>
    /// Results of the V2 calls. They share one number space with ServerProtocol.SERVER_*, because
    /// scs2Error2Error hands on serverError2Error's codes and the raw HTTP status otherwise.
    /// </summary>
    public static class ErrorCodes
    {
        public const uint VSCR_SUCCESS = 0;
        public const uint VSCR_ERROR = 1;
        public const uint VSCR_PARSE = 2;
        public const uint VSCR_PIN = 4;
        public const uint VSCR_PIN_BLOCKED = 6;
        public const uint VSCR_NOSUCHFILE = 9;
        public const uint VSCR_AUTH = 14;
        public const uint VSCR_EMPTY_COLLECTION = 204;
        public const uint VSCR_ERROR_NOT_FOUND = 404;
    }

    /// <summary>
    /// Results of the V1 calls, in the same number space as ServerProtocol.SERVER_*.
    /// </summary>
    public static class Error
    {
        public const uint NONE = 0;
        public const uint COMMUNICATION_ERROR = 1;
        public const uint EXCEPTION = 2;
        public const uint WRONG_PIN = 4;
        public const uint WRONG_PUK = 5;
        public const uint PIN_LOCKED = 6;
        public const uint PUK_LOCKED = 7;
        public const uint NO_CARDS = 9;
        public const uint INVALID_AUTHORIZATION = 14;
    }

    /// <summary>
    /// Certificate states of V2, as CloudData.getCertValidity reads them.
    /// </summary>
    public static class CertData
    {
        public const int CERT_ST_UNKNOWN = CloudData.CERT_STATUS_UNKNOWN;
        public const int CERT_ST_VALID = CloudData.CERT_STATUS_VALID;
        public const int CERT_ST_EXPIRED = CloudData.CERT_STATUS_EXPIRED;
        public const int CERT_ST_REVOKED = CloudData.CERT_STATUS_REVOKED;
        public const int CERT_ST_SUSPENDED = CloudData.CERT_STATUS_SUSPENDED;
        public const int CERT_ST_REMOVED = CloudData.CERT_STATUS_DELETED;
    }

    /// <summary>
    /// Certificate states of V1, as CloudData.getCertValidity reads them.
    /// </summary>
    public static class CertificateData
    {
        public const int STATUS_UNKNOWN = CloudData.CERT_STATUS_UNKNOWN;
        public const int STATUS_VALID = CloudData.CERT_STATUS_VALID;
        public const int STATUS_EXPIRED = CloudData.CERT_STATUS_EXPIRED;
        public const int STATUS_REVOKED = CloudData.CERT_STATUS_REVOKED;
        public const int STATUS_SUSPENDED = CloudData.CERT_STATUS_SUSPENDED;
        public const int STATUS_PENDING_DELETION = CloudData.CERT_STATUS_DELETED;
    }
}
