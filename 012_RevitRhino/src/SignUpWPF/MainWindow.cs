using System.Windows;
using System.Windows.Controls;
using SharedLicensing;

namespace SignUpWPF
{
    /// <summary>
    /// The sign-up window LicenseUtils.SignUp opens: full name, company and email go into the
    /// DataEntry when the user signs up; it closes once the email is valid. Cancel leaves the entry
    /// empty, so the sign-up is not successful.
    /// </summary>
    public class MainWindow : Window
    {
        public MainWindow(DataEntry dataEntry, string appName)
        {
            Title = appName + " sign up";
            SizeToContent = SizeToContent.WidthAndHeight;
            var fullName = new TextBox();
            var company = new TextBox();
            var email = new TextBox();
            var signUp = new Button { Content = "Sign up", IsDefault = true };
            signUp.Click += (sender, e) =>
            {
                dataEntry.FullName = fullName.Text;
                dataEntry.Company = company.Text;
                dataEntry.Email = email.Text;
                if (dataEntry.Successful())
                    Close();
                else
                    MessageBox.Show(this, "Please enter a valid email address.");
            };
            var panel = new StackPanel { Margin = new Thickness(12), MinWidth = 280 };
            foreach (var (label, box) in new[] { ("Full name", fullName), ("Company", company), ("Email", email) })
            {
                panel.Children.Add(new Label { Content = label });
                panel.Children.Add(box);
            }
            panel.Children.Add(signUp);
            panel.Children.Add(new Button { Content = "Cancel", IsCancel = true });
            Content = panel;
        }
    }
}
