using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Xml.Serialization;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Extensions;
using TELVIRIX.CommonLib.Models;

namespace TELVIRIX
{
    /// <summary>
    /// Forwards method calls to a separate host process over the "TELVIRIXPipe" named pipe and
    /// reads back an XML-serialized ResultModel.
    /// </summary>
    internal class HostConnectionClient
    {
        private readonly TELVIRIXEnvironment _environment;

        public HostConnectionClient(TELVIRIXEnvironment environment)
        {
            _environment = environment;
        }
        internal IntPtr Start(string method, params object[] args)
        {
            return Invoke(out var _, null, method, args);
        }
        internal IntPtr Start<T>(out T outData, string method, params object[] args)
        {
            outData = default(T);
            // The expected type name is sent so the host can shape its output. Output is
            // deserialized only when the return code is not an error, so outData stays default
            // otherwise.
            var result = Invoke(out var resultModel, typeof(T).ToString(), method, args);
            if (result.IsError())
            {
                return result;
            }
            outData = Deserialize<T>(resultModel.Output);
            return result;
        }

        internal IntPtr Invoke(out ResultModel resultModel, string outputTypeName, string method, params object[] args)
        {
            resultModel = null;
            try
            {
                // Checking for the host process by name first returns at once, instead of waiting
                // out the 60-second connect timeout.
                Process[] processes = Process.GetProcessesByName("IntelGraphicsTELVIRIX");
                if (processes.Length == 0)
                {
                    return (IntPtr)ReturnCode.TELVIRIX_HOST_IS_NOT_RUNNING;
                }

                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "TELVIRIXPipe", PipeDirection.InOut))
                {
                    var input = Serialize(new MethodInvokeModel(method, _environment, outputTypeName, args));
                    byte[] inputData = Encoding.UTF8.GetBytes(input);
                    pipeClient.Connect(60 * 1000);
                    // ReadMode can only be set once connected. Message mode lets IsMessageComplete
                    // mark the end of one reply.
                    pipeClient.ReadMode = PipeTransmissionMode.Message;
                    pipeClient.Write(inputData, 0, inputData.Length);
                    StringBuilder outputStringBuilder = new StringBuilder();
                    byte[] pipeBuffer = new byte[10 * 1024];
                    do
                    {
                        // The reply is read in 10 KB chunks until the host's message is complete.
                        pipeClient.Read(pipeBuffer, 0, pipeBuffer.Length);
                        string output = Encoding.UTF8.GetString(pipeBuffer);
                        outputStringBuilder.Append(output);
                        pipeBuffer = new byte[pipeBuffer.Length];
                    }
                    while (!pipeClient.IsMessageComplete);

                    string serializedResult = outputStringBuilder.ToString();
                    resultModel = Deserialize<ResultModel>(serializedResult);
                    // The host's ReturnCode is the caller's return value.
                    return (IntPtr)resultModel.ReturnCode;
                }
            }
            catch (TimeoutException)
            {
                Logger.Error("Unable to connect to TELVIRIXHost");
                return (IntPtr)ReturnCode.CONNECTION_TO_HOST_TIMEOUT;
            }
            catch (Exception e)
            {
                Logger.Error("Unknown error in TELVIRIXHost: " + e.Message);
                return (IntPtr)ReturnCode.UNKNOWN_ERROR;
            }
        }

        private static string Serialize<T>(T input)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // The serializer is built from the runtime type, so a derived instance serializes
                // with its own members.
                XmlSerializer serializer = new XmlSerializer(input.GetType());
                serializer.Serialize(stringWriter, input);
                return stringWriter.ToString();
            }
        }

        private static T Deserialize<T>(string input)
        {
            using (StringReader stringReader = new StringReader(input))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stringReader);
            }
        }

    }
}
