/*
 * Defines the JIP protocol exceptions: a general protocol error derived from IOException, and a
 * version error derived from that. Code catching IOException or JIPProtocolException therefore
 * also catches version failures.
 */
using System;
using System.IO;

namespace com.melsabex.jip
{
    
    public class JIPProtocolException : System.IO.IOException
    {
        private const long serialVersionUID = -7476351909928310707L;
        
        public JIPProtocolException() : base() {}
        
        public JIPProtocolException(String message) : base(message) {}
    } // class JIPProtocolException
    
    public class JIPProtocolVersionException : JIPProtocolException
    {
        private const long serialVersionUID = -7358466209119216295L;
        
        public JIPProtocolVersionException() : base() {}
        
        public JIPProtocolVersionException(String message) : base(message) {}
    } // class JIPProtocolVersionException
    
} // package com.melsabex.jip
