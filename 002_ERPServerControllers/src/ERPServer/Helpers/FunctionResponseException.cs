/*
 * Exception subclass holding a private FunctionResponse property, with only a parameterless
 * constructor.
 */
using System;
using ImsPosLibraryCore.Models;

namespace ERPServer.Helpers
{
    public class FunctionResponseException: Exception
    {
        private FunctionResponse functionResponse { get; set; }

        public FunctionResponseException()
        {

        }
    }
}
