using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Networking
{
    /// <summary>
    /// Sends on its own unbound client and receives on a separate listener bound to the local port,
    /// so replies from a peer come back to that port rather than to the sender's ephemeral one.
    /// </summary>
    public class UDPPort
    {
        private ListenThread workthread;	//create object for worker thread class
        private Thread lt;		//create a system thread
        private int UDPport;		//the port to be used for datagrams
        private UdpClient sendclient = new UdpClient();		//create UDP sender object

        //when the UDPport object is created, this will be passed in the instantiation method…we will also create an instance of the listening thread class here.
        public UDPPort(int port)
        {
            UDPport = port;
            // The listener socket is bound here, at construction; a busy port leaves client null,
            // and Start binds it then.
            workthread = new ListenThread(UDPport);
        }

        //this is the way we start our new thread		
        public void Start()
        {
            // Stop closes the listener socket, so a start without one binds a new one; a busy port
            // throws to the caller.
            if (workthread.client == null) workthread.client = new UdpClient(UDPport);
            //this tells the system to create thread running based on the class  ListenThread() – Thread() method
            lt = new Thread(workthread.Thread);
            lt.Start();		//start the thread
        }

        //this is how we stop our thread - set the variable as true.		
        public void Stop()
        {
            // The flag is set before closing so that when Close unblocks Receive with an
            // exception, the loop sees the exit request and ends.
            workthread.ThreadExit = true;		//set the bool variable to true
            if (workthread.client != null) workthread.client.Close();		     //close the datagram socket	
            workthread.client = null;
        }

        //sender for datagrams
        public void SendData(string IPAddress, string datagram, int port)
        {
            byte[] sendBytes = Encoding.ASCII.GetBytes(datagram);
            try
            {
                sendclient.Send(sendBytes, sendBytes.Length, IPAddress, port);
            }
            catch (Exception)
            {
            }
        }

        ~UDPPort()
        {
            workthread.ThreadExit = true;
        }
    }

    public class ListenThread
    {
        public UdpClient client;		//create datagram listener object
		public bool ThreadRunning;		//boolean to define we have started
		public bool ThreadExit;		    //boolean to define if we need to exit thread
		
		//instantiate datagram listener object
		public ListenThread(int port)
		{
            try
            {
                client = new UdpClient(port);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This function in code is the actual thread - it does a
        /// synchronous wait on data…..this way we don’t use CPU for 
        /// nothing….but can still easily cancel when we want to
        /// </summary>
        public void Thread()
        {
            ThreadRunning = true;
            IPEndPoint remoteEP = null;
            byte[] receivebuff;
            string returndata = "";

            try
            {
                remoteEP = new IPEndPoint(IPAddress.Any, 0);
                do
                {
                    try
                    {
                        // Receive blocks until a datagram arrives; the loop only ends after a
                        // datagram or after Close interrupts it.
                        receivebuff = client.Receive(ref remoteEP);  //when we get a datagram
                        returndata = Encoding.ASCII.GetString(receivebuff);  //Process this according to datagram
                        ProcessDatagram(returndata);
                    }
                    catch (Exception)
                    {

                    }
                }
                while (!ThreadExit);
            }
            catch (Exception)
            {
            }

            ThreadRunning = false;
            // Resetting the flag lets the same ListenThread be started again after a stop.
            ThreadExit = false;
        }

        //sorts out what to do with the datagram...
        private void ProcessDatagram(string datagram)
        {
            String[] substrings = datagram.Split('=');
            // At least one '=' is needed, so "pipe=command" gives two parts; text with no '=' is
            // ignored.
            if (substrings.GetUpperBound(0) > 0)
            {
                string sPipe = substrings[0];
                string sCommand = substrings[1];
            }

        }
    }
}
