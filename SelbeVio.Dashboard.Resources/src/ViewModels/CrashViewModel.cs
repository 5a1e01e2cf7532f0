/*
 * Holds a crash report's text and builds two commands for a crash view: one emails the text over
 * SMTP, the other shuts down the WPF application. Both constructors set ReportContent before
 * calling Init, which sets the display name and creates the commands. The send command reads
 * ReportContent only when it runs.
 */
using System;
using System.Reactive;
using ReactiveUI;
using System.Net;
using System.Net.Mail;
using System.Windows;
using SendGrid;

namespace SelbeVio.Dashboard.Resources.ViewModels
{
    public class CrashViewModel : ReactiveObject, Splat.IEnableLogger
    {
        public CrashViewModel(Exception exception)
        {
            // Exception.ToString() includes the type, message, inner exceptions and stack trace,
            // so the mail body carries more than the message alone.
            ReportContent = exception.ToString();
            Init();
        }

        public CrashViewModel(string exception)
        {
            ReportContent = exception;
            Init();
        }

        public string ReportContent { get; private set; }

        public string DisplayName { get; private set; }

        public ReactiveCommand<Unit, Unit> SendReport { get; private set; }

        public ReactiveCommand<Unit, Unit> CloseApplication { get; private set; }

        void Init()
        {
            DisplayName = "Reactiv";

            SendReport = ReactiveCommand.Create(() =>
            {
                MailAddress from = new MailAddress("reports@mailer.example", "Stage Debug Report");
                MailAddress to = new MailAddress("techsupport@support.example", "Product Support");

                try
                {
                    // A new SmtpClient is built on each run, using SSL on port 587 and signing in
                    // with the sender address rather than the current Windows account.
                    var smtp = new SmtpClient
                    {
                        Host = "smtp.office365.com",
                        Port = 587,
                        EnableSsl = true,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(from.Address, "<SMTP_PASSWORD>")
                    };
                    using (var message = new MailMessage(from, to)
                    {
                        Subject = "Subject",
                        Body = ReportContent
                    })
                    {
                        smtp.Send(message);
                    }
                }
                catch (Exception)
                {

                }

                return Unit.Default;
            });

            CloseApplication = ReactiveCommand.Create(() =>
            {
                // Shutdown ends the whole application, not just the crash window.
                Application.Current.Shutdown();
                return Unit.Default;
            });
        }
    }
}
