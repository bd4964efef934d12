/*
 * Holds the version number 21.0 and the command codes for that protocol version. The constructor
 * is protected, so the class is used only as a constant holder or a base class. Every code here is
 * 0x31 or higher, above the handshake codes 17 to 20 in KJIPHandshake, so the two sets never
 * overlap.
 */
using com.melsabex.jip;
namespace com.melsabex.jip.v21
{
    public abstract class KJIPOpcodes_21_0
    {

        /// <summary>
        /// kMajorVersion 21 and kMinorVersion 0 together give version 21.0, matching the _21_0
        /// suffix of the class name.
        /// </summary>
        public const int kMajorVersion = 21;
        public const int kMinorVersion = 0;

        public const int kObfuscationKey_21_0 = 0x52AFC193;

        /// <summary>
        /// Codes 0x31 through 0x41 run without gaps. The list then jumps to 0x51 and runs to 0x5C,
        /// with 0x56 not assigned in this class.
        /// </summary>
        public const int kOp_clientDisconnect = 0x31;
        public const int kOp_attribute = 0x32;
        public const int kOp_initialize = 0x33;
        public const int kOp_setPathID = 0x34;
        public const int kOp_bindingList = 0x35;
        public const int kOp_bindingListElement = 0x36;
        public const int kOp_metricListWentAway = 0x37;
        public const int kOp_metricWentAway = 0x38;
        public const int kOp_newMetricList = 0x39;
        public const int kOp_newMetric = 0x3A;
        public const int kOp_transactionList = 0x3B;
        public const int kOp_transaction = 0x3C;
        public const int kOp_setBlameStackSnapshot = 0x3D;
        public const int kOp_clientReadyToSendData = 0x3E;
        public const int kOp_keepAlive = 0x3F;
        public const int kOp_refreshConnectionRequest = 0x40;
        public const int kOp_renameClient = 0x41;
        public const int kOp_stopRecordingAttribute = 0x51;
        public const int kOp_startRecordingAttribute = 0x52;
        public const int kOp_beginSendingData = 0x53;
        public const int kOp_disableAgentReporting = 0x54;
        public const int kOp_enableAgentReporting = 0x55;
        public const int kOp_ping = 0x57;
        public const int kOp_addTransactionTraceFilter = 0x58;
        public const int kOp_removeTransactionTraceFilter = 0x59;
        public const int kOp_acknowledgeClientDisconnect = 0x5A;
        public const int kOp_actualClientName = 0x5B;
        public const int kOp_ackRefreshConnection = 0x5C;

        // ... no need for instances of this class
        protected KJIPOpcodes_21_0()
        {
        }
    } // class KJIPOpcodes_21_0
} // package com.melsabex.jip.v21
