/*
 * Installs certificates into the local machine's certificate stores, reading the .crt files from
 * the executable's own folder. Several intermediate CA certificates go into the Intermediate
 * Certification Authorities store, then two root certificates go into the Trusted Root store. Each
 * file is loaded and added in turn. The first exception (for example a missing file or an access
 * failure) skips every remaining step and goes to the catch.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace CertificatesInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Paths are built from the assembly's folder rather than the current working
                // directory, so the .crt files must sit beside the executable.
                string exeDir = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;

                string certFileCAL = exeDir + "\\CALSAVELRootCAG2.crt";
                string certFileQCA = exeDir + "\\TSPDQCAG2.crt";
                string certFileQCAMOB = exeDir + "\\TSPDQCAMOBG2.crt";


                X509Store storeCA = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                // LocalMachine stores need write access, so ReadWrite opening fails with an
                // exception unless the process runs elevated; the catch then prints the
                // message and ends with a failure exit code.
                storeCA.Open(OpenFlags.ReadWrite);

                //Install QCA 
                X509Certificate myQCA = X509Certificate.CreateFromCertFile(certFileQCA);
                // X509Store.Add takes an X509Certificate2, so each loaded X509Certificate is
                // wrapped before adding.
                storeCA.Add(new X509Certificate2(myQCA));

                //Install QCAMOB 
                X509Certificate myQCAMOB = X509Certificate.CreateFromCertFile(certFileQCAMOB);
                storeCA.Add(new X509Certificate2(myQCAMOB));

                //G3 certificates

                certFileQCA = exeDir + "\\DradaVelQCAG3.crt";
                certFileQCAMOB = exeDir + "\\DradaVelMobileeIDASQCAG3.crt";
                //Install QCA 
                myQCA = X509Certificate.CreateFromCertFile(certFileQCA);
                storeCA.Add(new X509Certificate2(myQCA));

                //Install QCAMOB 
                myQCAMOB = X509Certificate.CreateFromCertFile(certFileQCAMOB);
                storeCA.Add(new X509Certificate2(myQCAMOB));

                //OUTRAS QCA
                certFileQCA = exeDir + "\\DradaVelAdvancedeIDASCAG3.crt";
                //Install QCA 
                myQCA = X509Certificate.CreateFromCertFile(certFileQCA);
                storeCA.Add(new X509Certificate2(myQCA));

                storeCA.Close();




                X509Store storeR = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                storeR.Open(OpenFlags.ReadWrite);

                //G2 cert
                X509Certificate myR = X509Certificate.CreateFromCertFile(certFileCAL);
                storeR.Add(new X509Certificate2(myR));

                // certFileCAL is reassigned only after the G2 root has been read, so these steps
                // must stay in this order.
                certFileCAL = exeDir + "\\DradaVelRootCAG3.crt";
                //Install CAL
                myR = X509Certificate.CreateFromCertFile(certFileCAL);
                storeR.Add(new X509Certificate2(myR));
                storeR.Close();


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // The exception is not rethrown, so the process exits normally but reports failure
                // through exit code 1.
                Environment.ExitCode = 1;
            }
        }

    }
}
