// Stand-in for the MSP QR-payment service client (namespace SmartPay; a payment service that
// can't be had). Like any billing stand-in it approves no payment: every charge is answered
// "not approved", unless a test has itself called ApproveNextPaymentForTest.
using System;
using System.Collections.Generic;

namespace SmartPay
{
    public class MSP
    {
        static readonly object Sync = new object();
        static readonly Queue<string> Approvals = new Queue<string>();
        static readonly List<(string receiverId, string qrText, decimal amount, string responseCode, string transactionId)> Charges =
            new List<(string, string, decimal, string, string)>();

        readonly string _receiverId;
        readonly HashSet<string> _accessTokens = new HashSet<string>();
        readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();

        public MSP(string receiverId, string baseSecret)
        {
            _receiverId = receiverId;
        }

        // Every charge asked of the service, with its answer.
        public static IReadOnlyList<(string receiverId, string qrText, decimal amount, string responseCode, string transactionId)> Payments
        {
            get { lock (Sync) return Charges.ToArray(); }
        }

        // Test only: the next charge is approved under this transaction id.
        public static void ApproveNextPaymentForTest(string transactionId)
        {
            lock (Sync)
                Approvals.Enqueue(transactionId);
        }

        public string RequestAccessToken()
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_accessTokens)
                _accessTokens.Add(token);
            return token;
        }

        public string RequestSessionId(string accessToken)
        {
            lock (_accessTokens)
            {
                if (accessToken == null || !_accessTokens.Contains(accessToken))
                    throw new InvalidOperationException("MSP: invalid access token.");
                var sessionId = Guid.NewGuid().ToString("N");
                _sessions[sessionId] = accessToken;
                return sessionId;
            }
        }

        public PaymentResult Pay(string accessToken, string sessionId, string qrText, decimal amount)
        {
            lock (_accessTokens)
                if (sessionId == null || !_sessions.TryGetValue(sessionId, out var owner) || owner != accessToken)
                    throw new InvalidOperationException("MSP: invalid session.");

            PaymentResult result;
            lock (Sync)
            {
                result = Approvals.Count > 0
                    ? new PaymentResult { responseCode = "000", responseDesc = "Payment approved.", transactionId = Approvals.Dequeue() }
                    : new PaymentResult { responseCode = "001", responseDesc = "Payment not approved.", transactionId = null };
                Charges.Add((_receiverId, qrText, amount, result.responseCode, result.transactionId));
            }
            return result;
        }
    }

    public class PaymentResult
    {
        public string responseCode { get; set; }

        public string responseDesc { get; set; }

        public string transactionId { get; set; }
    }
}
