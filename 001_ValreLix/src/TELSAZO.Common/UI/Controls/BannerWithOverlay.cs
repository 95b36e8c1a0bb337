/*
 * Builds an Eto panel of separate rows stacked in one dynamic layout: a banner image, a logo, a
 * text label of messages and a licence link. Clicks on the banner or the logo both go through
 * OpenHelp. Clicks on the link are raised again as LicenseLinkClicked for the owner to handle.
 * After construction, callers change the panel through AddMessage and SetLicenseLinkText.
 */
using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Pack.Utilities;

namespace TELSAZO.Common.UI.Controls
{
    /// <summary>
    /// What a <see cref="BannerWithOverlay"/> shows.
    /// </summary>
    public class BannerOptions
    {
        public Image BannerImage { get; set; }
        public string HelpUrl { get; set; }
        public Image LogoImage { get; set; }
        public int LogoSize { get; set; }
        public int LogoMargin { get; set; }
    }

    /// <summary>
    /// Panel banner with the logo over it, a list of messages and a licence-status link.
    /// Clicking the banner or logo opens the help page.
    /// </summary>
    public class BannerWithOverlay : Panel
    {
        readonly BannerOptions options;
        /// <summary>
        /// The label wraps by word, so long messages grow downward instead of widening the panel.
        /// </summary>
        readonly Label messages = new Label { Wrap = WrapMode.Word };
        readonly LinkButton licenseLink = new LinkButton();

        public event EventHandler LicenseLinkClicked;
        public event EventHandler LicenseTextChanged;

        public BannerWithOverlay(BannerOptions options)
        {
            this.options = options;
            var banner = new ImageButton { Image = options.BannerImage };
            var logo = new ImageButton { Image = options.LogoImage, Width = options.LogoSize, Height = options.LogoSize };
            banner.Click += (s, e) => OpenHelp();
            logo.Click += (s, e) => OpenHelp();
            licenseLink.Click += (s, e) => LicenseLinkClicked?.Invoke(this, EventArgs.Empty);

            // LogoMargin pads the whole layout, not only the logo.
            var layout = new DynamicLayout { Padding = options.LogoMargin };
            layout.AddSeparateRow(banner);
            // The null is a stretch cell in the DynamicLayout, so the logo keeps its fixed size at
            // the left of its row.
            layout.AddSeparateRow(logo, null);
            layout.AddSeparateRow(messages);
            layout.AddSeparateRow(licenseLink);
            Content = layout;
        }

        /// <summary>
        /// This shortcut fixes LogoSize at 54 and leaves LogoMargin at 0. A null messages list adds
        /// nothing.
        /// </summary>
        public BannerWithOverlay(Image banner, Image logo, string helpUrl, IEnumerable<string> messages = null)
            : this(new BannerOptions { BannerImage = banner, LogoImage = logo, HelpUrl = helpUrl, LogoSize = 54 })
        {
            foreach (var message in messages ?? [])
                AddMessage(message);
        }

        public void AddMessage(string message)
        {
            // The first message fills an empty label and later ones go on new lines, so "A" then
            // "B" gives two lines.
            this.messages.Text = string.IsNullOrEmpty(this.messages.Text) ? message : this.messages.Text + "\n" + message;
        }

        public void SetLicenseLinkText(string text)
        {
            // Setting the same text again returns early, so LicenseTextChanged is raised only on a
            // real change.
            if (licenseLink.Text == text)
                return;
            licenseLink.Text = text;
            LicenseTextChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetLicenseLinkTextColour(Color colour)
        {
            licenseLink.TextColor = colour;
        }

        void OpenHelp()
        {
            // A null or empty HelpUrl makes banner and logo clicks do nothing.
            if (!string.IsNullOrEmpty(options.HelpUrl))
                LinkUtilities.OpenUrl(options.HelpUrl);
        }
    }
}
