/*
 * Collects recipient addresses in a dialog and hands them back to the window that opened it.
 * Pressing Enter in the text box checks the typed address against a pattern, rejects duplicates
 * regardless of case, and adds it to the list box. Each item's remove button takes its address out
 * again. Submit copies the list box items into EmailID and closes with a true result only when at
 * least one address is present. Callers test that result before reading EmailID. From three items
 * on, the list box gets a fixed height and a visible scroll bar; below that it sizes itself.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowerAutomateFlowGenerator
{
    /// <summary>
    /// Interaction logic for RecipientEmails.xaml
    /// </summary>
    public partial class RecipientEmails : Window
    {
        /// <summary>
        /// These are static, so a value written through one dialog is seen by every instance.
        /// </summary>
        public static string ReportName { get; set; }
        public static string FileName;

        /// <summary>
        /// Stays null until Submit runs and is rebuilt from scratch on each click, so removed
        /// addresses do not linger.
        /// </summary>
        public List<string> EmailID { get; set; }

        public PowerAutomateFlowGenerator.Services.Logs logger = new PowerAutomateFlowGenerator.Services.Logs();

        public RecipientEmails()
        {
            InitializeComponent();
        }

        private void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmailID = new List<string>();
                foreach (var item in listbox_Email.Items)
                {
                    var tmp = item.ToString();
                    EmailID.Add(tmp);
                }

                // Returning without setting DialogResult keeps the dialog open so the user can add
                // an address.
                if (EmailID.Count == 0)
                {
                    MessageBox.Show("Please enter at least one recipient email.");
                    return;
                }

                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "SubmitButton_Click");
                MessageBox.Show(ex.Message);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult means the caller never sees true, so nothing is
            // sent.
            this.Close();
        }

        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter acts; any other key released in the box is ignored.
                if (e.Key == Key.Enter)
                {
                    string email = txtEmail.Text.Trim();

                    // The local part must start with a letter, end with a letter or digit and be
                    // at least two characters long, so a one-letter local part is rejected. The
                    // part after the last dot must be at least two letters.
                    if (!Regex.IsMatch(txtEmail.Text, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
                    {
                        MessageBox.Show("Enter a valid email address");
                        txtEmail.Focus();
                        return;
                    }

                    if (IsDuplicateEmail(email))
                    {
                        MessageBox.Show("Email already exists in the list");
                        txtEmail.Focus();
                        return;
                    }
                    listbox_Email.Items.Add(email);

                    // Height NaN means automatic height in WPF. Three or more items switch to a
                    // fixed 80 with a scroll bar; fewer let the box size itself.
                    if (listbox_Email.Items.Count >= 3)
                    {
                        listbox_Email.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        listbox_Email.Height = 80;
                    }
                    else
                    {
                        listbox_Email.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
                        listbox_Email.Height = double.NaN;
                    }
                    txtEmail.Text = "";
                }
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "TextBox_PreviewKeyUp");
                MessageBox.Show("Error : " + ex.ToString());
            }
        }

        private bool IsDuplicateEmail(string email)
        {
            // The cast assumes every item is a string, which holds because only strings are added
            // here.
            return listbox_Email.Items.Cast<string>().Any(existingEmail => string.Equals(existingEmail, email, StringComparison.OrdinalIgnoreCase));
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's Tag carries the address to remove. Items.Remove drops the
                // first equal string, and duplicates are already refused when adding.
                string emailToRemove = (sender as Button)?.Tag.ToString();

                if (!string.IsNullOrEmpty(emailToRemove))
                {
                    listbox_Email.Items.Remove(emailToRemove);

                    if (listbox_Email.Items.Count <= 2)
                    {
                        listbox_Email.Height = double.NaN;
                        listbox_Email.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
                    }
                    else
                        listbox_Email.Height = 70;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "RemoveButton_Click");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selecting an item copies it into the text box, and clearing the selection empties the
        /// box.
        /// </summary>
        private void ListItemchanged(object sender, SelectionChangedEventArgs e)
        {
            if (listbox_Email.SelectedItem != null)
            {
                string selectedValue = listbox_Email.SelectedItem.ToString();
                txtEmail.Text = selectedValue;
            }
            else
                txtEmail.Text = "";
        }
    }
}
