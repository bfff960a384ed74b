/*
 * Two messenger requests whose asynchronous reply is a nullable CrossLangVersion: the first
 * carries the HTTP client, package name and server for an install, and the second carries a
 * version that is already known.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
using System.Net.Http;

namespace CrossLangDevStudio.Messages
{
    public class InstallPackageMessage : AsyncRequestMessage<CrossLangVersion?>
    {
        public InstallPackageMessage(HttpClient client, string name, string server)
        {
            Client = client;
            Name = name;
            Server = server;
        }

        public HttpClient Client { get;}
        public string Name { get;}
        public string Server { get;}
    }
    public class InstallPackageResponseMessage : AsyncRequestMessage<CrossLangVersion?>
    {
        public InstallPackageResponseMessage(CrossLangVersion? version)
        {
            Version = version;
        }

        public CrossLangVersion? Version { get; }
    }
}
