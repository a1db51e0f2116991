/*
 * Holds the outcome of testing one named service: the name is fixed at construction and must not
 * be blank, while the success flag and result text stay freely settable.
 */
using System;
using core.pelmeTia;

namespace core.talleVia.network
{
    public class ServiceTestResult
    {
        readonly string _serviceName;
        public ServiceTestResult(string serviceName)
        {
            if (serviceName.IsNullOrWhiteSpace())
                throw new ArgumentException("A service name is required", "serviceName");
            _serviceName = serviceName;
        }

        public string ServiceName { get { return _serviceName; } }

        public bool Success { get; set; }

        public string Result { get; set; }
    }
}
