using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace EmailLibrary
{
    public partial class EmailAccountsPage:Page
    {
        List<AccountViewModel> accounts;
        string emailRootDirectory;
        List<EmailAccountHomePage> OpenAccountPages;
        
        public EmailAccountsPage()
        {
            InitializeComponent();

            AccountList.DataContextChanged += AccountList_DataContextChanged;

            LoadAccounts();
        }

        private void AccountList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AccountList.Items.Count > 0)
                AddAccountPanel.SetValue(Grid.ColumnSpanProperty, 1);
            else
                AddAccountPanel.SetValue(Grid.ColumnSpanProperty, 3);
        }

        // default email folders are location agnostic
        // Any folder anywhere with a credentials file is a valid account
        public void LoadAccounts()
        {
            Accounts = GetAccounts();
            AccountList.DataContext = null;
            AccountList.DataContext = Accounts;
            
            // Open pages for all accounts (creates one OpenAccountPages entry per account)
            OpenAllAccountPages();
        }

        // Load just one account from folder - used when actual external files change
        private AccountViewModel LoadAccountFromFolder(string folderpath)
        {
            // Check for deletion marker first
            var deleteMarkerPath = Path.Combine(folderpath, "account_deleted.marker");
            if (File.Exists(deleteMarkerPath))
            {
                System.Console.WriteLine("Found deleted account in folder: " + folderpath);
                try
                {
                    // Rename folder first so we don't see it again next time
                    var parentDir = Directory.GetParent(folderpath).FullName;
                    var folderName = Path.GetFileName(folderpath);
                    var newFolderPath = Path.Combine(parentDir, folderName + "_DELETING");
                    
                    if (!Directory.Exists(newFolderPath))
                    {
                        Directory.Move(folderpath, newFolderPath);
                        System.Console.WriteLine("Renamed folder to: " + newFolderPath);
                        
                        // Delete the renamed folder
                        System.Threading.Tasks.Task.Run(() => 
                        {
                            try 
                            {
                                System.Threading.Thread.Sleep(1000);
                                Directory.Delete(newFolderPath, true);
                                System.Console.WriteLine("Successfully deleted folder: " + newFolderPath);
                            }
                            catch (Exception ex)
                            {
                                System.Console.WriteLine("Error deleting folder " + newFolderPath + ": " + ex.Message);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error handling deleted account folder " + folderpath + ": " + ex.Message);
                }
                return null; // Don't load this account
            }

            var credentialFileName = Path.Combine(folderpath, "credentials.xml");
            var folder = new DirectoryInfo(folderpath);
            var folderInfo = new FileInfo(credentialFileName);
            if (!folderInfo.Exists)
                return null;

            var credentials = EmailAccountCredentials.LoadCredentialsFromFile(credentialFileName);
            
            if (credentials == null)
                return null;

            // Register email mapping for Office365 accounts
            if (!string.IsNullOrEmpty(credentials.MicrosoftAccountEmail) && 
                !string.IsNullOrEmpty(credentials.UserName) &&
                credentials.ServerDomain == "outlook.office365.com")
            {
                OutlookToken.SetEmailMapping(credentials.UserName, credentials.MicrosoftAccountEmail);
                System.Console.WriteLine($"LoadAccountFromFolder: Registered email mapping {credentials.UserName} -> {credentials.MicrosoftAccountEmail}");
            }

            return new AccountViewModel(credentials.UserName, credentials);
        }

        private void AccountList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OpenSelectedAccount();
        }

        private void AccountList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click to open account page
            OpenSelectedAccount();
        }

        private void OpenSelectedAccount()
        {
        }

        // binding AccountViewModel through multiple
        // pages creates headaches - so just get the List
        public List<AccountViewModel> SortedAccounts 
        { get 
            {

                if (accounts == null)
                    return new List<AccountViewModel>();
                
                var sorted = from account in accounts
                             orderby account.LastTimeSelected descending
                             select account;
                return sorted.ToList();
            } 
        }

        public List<AccountViewModel> Accounts { 
            get { 
                return accounts; 
            } 
            set { 
                System.Console.WriteLine("Accounts setter called, setting " + (value == null ? "null" : $"{value.Count} items"));
                accounts = value; 
            } 
        }

        //accounts are organized by email address - each email address is also a folder name -
        //the folders are all in one parent folder
        public string EmailRootDirectory
        {
            get
            {
                return EmailMasterPage.MasterPage.EmailRootDirectory;
            }
        }

        internal AccountViewModel RefreshAccounts()
        {
            // update account list if subfolders exist without matching credentials ( ie remove an account I created today )
            var foplder = new DirectoryInfo(EmailRootDirectory);

            System.Collections.Generic.Dictionary<String, AccountViewModel> lookup = Accounts.ToDictionary(a => a.Email);

            // the folder for this email
            foreach (var subfolder in foplder.GetDirectories())
            {
                // see if the account for this folder is in the account list
                var account = LoadAccountFromFolder(subfolder.FullName);
                if (account != null && !string.IsNullOrEmpty(account.Email) && !lookup.ContainsKey(account.Email))
                {
                    Accounts.Add(account);

                    // now refresh the account
                    OpenAccountPage(account)?.RunCommand("refresh");

                    return account;
                }
            }
            return null;
        }
        
        // Load ALL accounts on startup (ignores deleted ones until commit)
        public List<AccountViewModel> GetAccounts()
        {
            // Check if accounts were already loaded (preserve deletion state)
            if (accounts != null && accounts.Count > 0)
            {
                System.Console.WriteLine($"GetAccounts: Returning existing {accounts.Count} accounts");
                return accounts;
            }
            
            if (accounts == null)
                accounts = new List<AccountViewModel>();
            accounts.Clear();
            
            try
            {
                System.Console.WriteLine("GetAccounts: Loading accounts from " + EmailRootDirectory);
                var folder = new DirectoryInfo(EmailRootDirectory);
                var subfolders = folder.GetDirectories();
                
                System.Console.WriteLine($"GetAccounts: Found {subfolders.Length} directories");

                string debugInfo = $"GetAccounts: Loading from '{EmailRootDirectory}', Found {subfolders.Length} directories\n\n";

                foreach (var subfolder in subfolders)
                {
                    System.Console.WriteLine("GetAccounts: Checking directory " + subfolder.Name);
                    debugInfo += $"Checking: {subfolder.Name}\n";
                    
                    var account = LoadAccountFromFolder(subfolder.FullName);
                    if (account != null)
                    {
                        System.Console.WriteLine($"GetAccounts: Loaded account {account.Email}");
                        debugInfo += $"  ✓ Loaded account: {account.Email}\n";
                        accounts.Add(account);
                    }
                    else
                    {
                        System.Console.WriteLine("GetAccounts: Directory " + subfolder.Name + " did not contain valid account");
                        debugInfo += $"  ✗ No valid account\n";
                    }
                }
                
                debugInfo += $"\nTotal accounts loaded: {accounts.Count}";
                
                System.Console.WriteLine($"GetAccounts: Total {accounts.Count} accounts loaded from {EmailRootDirectory}");
                EmailMasterPage.LogEvent($"GetAccounts: Total {accounts.Count} accounts loaded from {EmailRootDirectory}");
                
                // Show debug info if no accounts found
                if (accounts.Count == 0)
                {
                    EmailMasterPage.LogEvent(debugInfo);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"GetAccounts: Error loading accounts: {ex.Message}");
                EmailMasterPage.LogEvent($"GetAccounts: Error loading accounts: {ex.Message}");
                EmailMasterPage.LogEvent($"GetAccounts: Stack trace: {ex.StackTrace}");
            }
            
            return accounts; 
        }

        // create the page that handles the account activity
        private EmailAccountHomePage OpenAccountPage(AccountViewModel account)
        {
            // create a page for the account and open it
            var newAccountPage = new EmailAccountHomePage(account);
            newAccountPage.PackageUpdated += OpenAccountPage_PackageUpdated;
            if (newAccountPage.Error != null)
                return null;
            OpenAccountPages.Add(newAccountPage);
            AddAccountPanel.SetValue(Grid.ColumnSpanProperty, 1);
            
            return newAccountPage;
        }

        // Open pages for ALL accounts (called during app startup)
        // This creates one OpenAccountPages entry per account, NOT per folder
        private void OpenAllAccountPages()
        {
            OpenAccountPages = new List<EmailAccountHomePage>();
            
            foreach (var account in Accounts)
            {
                OpenAccountPage(account);
            }
        }

        public delegate void PackageUpdateEvent(AccountViewModel account, EmailFolderViewModel folderViewModel, string strEvent, TelmeTo.SSPackageListItem packagelistitem);
        public event PackageUpdateEvent PackageUpdated;

        private void OpenAccountPage_PackageUpdated(AccountViewModel account, EmailFolderViewModel folderViewModel, string strEvent, TelmeTo.SSPackageListItem packagelistitem)
        {
            if (PackageUpdated != null)
                PackageUpdated(account, folderViewModel, strEvent, packagelistitem);
        }

        public IReadOnlyList<EmailAccountHomePage> GetOpenAccountPages()
        {
            if (OpenAccountPages == null)
            {
                return new List<EmailAccountHomePage>();
            }
            return OpenAccountPages.ToList();
        }

        public void CancelAllImapSyncs()
        {
            if (OpenAccountPages == null) return;
            
            EmailMasterPage.LogEvent("CancelAllImapSyncs: Canceling IMAP sync for " + OpenAccountPages.Count + " open accounts");
            
            foreach (var page in OpenAccountPages)
            {
                try
                {
                    if (page?.ViewModel != null)
                    {
                        EmailMasterPage.LogEvent("CancelAllImapSyncs: Canceling sync for " + page.Account.Email);
                        page.ViewModel.CancelImapSync();
                    }
                }
                catch (Exception ex)
                {
                    EmailMasterPage.LogEvent("CancelAllImapSyncs: Error canceling sync for " + page.Account.Email + " - " + ex.Message);
                }
            }
        }

        public EmailAccountHomePage GetAccountPage(AccountViewModel account)
        {
            EmailAccountHomePage accountPage = OpenAccountPages.Where(a => a.Account.Email == account.Email).FirstOrDefault();
            if (accountPage != null)
            {
                EmailMasterPage.LogEvent("GetAccountPage: Reusing existing page for " + account.Email);
                return accountPage;
            }

            EmailMasterPage.LogEvent("GetAccountPage: Creating NEW page for " + account.Email);
            accountPage = new EmailAccountHomePage(account);
            accountPage.PackageUpdated += OpenAccountPage_PackageUpdated;
            if (accountPage.Error != null)
                return null;
            OpenAccountPages.Add(accountPage);
            AddAccountPanel.SetValue(Grid.ColumnSpanProperty, 1);
            return accountPage;
        }

        private void SaveAccounts()
        {
            foreach (var account in Accounts)
            {
                account.Credentials.Save();
            }
        }

        private void AddAccount_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.MasterPage.runCommand("AddAccount", null);
        }        //Add Account
        // called from EmailMasterPage::AddAccount
        internal async Task<bool> LinkGmailAccount(EmailAccountCredentials credentials)
        {
            AccountViewModel addaccount = new AccountViewModel(credentials.UserName, credentials);
            return await EmailMasterPage.MasterPage.TestOauthAccount(addaccount);
        }
        // Link an Outlook/M365 account via OAuth
        internal async Task<bool> LinkOutlookAccount(EmailAccountCredentials credentials)
        {
            AccountViewModel addaccount = new AccountViewModel(credentials.UserName, credentials);
            return await EmailMasterPage.MasterPage.TestOauthAccount(addaccount);
        }
        // Link a Yahoo account via OAuth (XOAUTH2)
        internal async Task<bool> LinkYahooAccount(EmailAccountCredentials credentials)
        {
            AccountViewModel addaccount = new AccountViewModel(credentials.UserName, credentials);
            return await EmailMasterPage.MasterPage.TestOauthAccount(addaccount);
        }
        // Test account from two textfields on AddAccount
        internal async Task<bool> TestAccount(EmailAccountCredentials credentials)
        {
            AccountViewModel addaccount = new AccountViewModel(credentials.UserName, credentials);
            return await EmailMasterPage.MasterPage.TestAccount(addaccount);
        }

        //Add Account
        internal void AddAccount(EmailAccountCredentials credentials)
        {
            // Validate email address format
            if (string.IsNullOrWhiteSpace(credentials.UserName) || !credentials.UserName.Contains("@"))
            {
                System.Windows.MessageBox.Show("Please enter a valid email address");
                return;
            }
            
            // Normalize email address (lowercase)
            credentials.UserName = credentials.UserName.Trim().ToLower();
            
            // Check if account with this email already exists
            if (Accounts.Any(a => a.Email.Equals(credentials.UserName, StringComparison.OrdinalIgnoreCase)))
            {
                System.Windows.MessageBox.Show("An account with this email address already exists!");
                return;
            }
            
            // Create folder name from email address
            // Replace @ with _at_ and other problematic characters
            string folderName = CreateSafeFolderName(credentials.UserName);
            
            // Create account folder directly under the app root
            string accountFolder = Path.Combine(EmailMasterPage.MasterPage.EmailRootDirectory, folderName);
            
            // Ensure directory exists
            if (!Directory.Exists(accountFolder))
            {
                Directory.CreateDirectory(accountFolder);
            }

            // write the credentials to the folder
            credentials.Save();

            var account = new AccountViewModel(credentials.UserName, credentials);
            var newAccountPage = new EmailAccountHomePage(account);
            newAccountPage.PackageUpdated += OpenAccountPage_PackageUpdated;

            // bail without doing anything
            if (newAccountPage.Error != null)
            {
                System.Windows.MessageBox.Show("Error creating account: " + newAccountPage.Error?.ToString());
                return;
            }

            // add page - accounts are pages and have a view tool that indicates the state of the loging
            OpenAccountPages.Add(newAccountPage);

            Accounts.Add(account);
            AccountList.Items.Refresh();
            AccountList.SelectedItem = account;
            AddAccountPanel.SetValue(Grid.ColumnSpanProperty, 1);

            // start the first sync for the new account
            EmailMasterPage.LogEvent("EmailAccountsPage: Starting sync for newly configured account " + account?.Email);
            newAccountPage.ShowSettings(false);
            newAccountPage.RunCommand("refresh");
            EmailMasterPage.LogEvent("EmailAccountsPage: RunCommand(refresh) called");
        }
        
        /// <summary>
        /// Creates a safe folder name from an email address
        /// </summary>
        private string CreateSafeFolderName(string email)
        {
            // Create a safe folder name by:
            // 1. Replace @ with _at_
            // 2. Replace dots with _dot_
            // 3. Replace spaces with _
            // 4. Add a hash of the original email to ensure uniqueness
            
            string safeString = email.Replace("@", "_at_")
                                   .Replace(".", "_dot_")
                                   .Replace(" ", "_");
            
            // Add a short hash to ensure uniqueness
            string hash = System.Convert.ToBase64String(
                System.Security.Cryptography.SHA256.Create()
                    .ComputeHash(System.Text.Encoding.UTF8.GetBytes(email)))
                .Substring(0, 8)
                .Replace("/", "_")
                .Replace("+", "-")
                .Replace("=", "");
            
            return safeString + "_" + hash;
        }

        //This is the main xaml that has the tabs, a way to create an account tab or list of open accounts,
        //this part handles the close button on an account page
        internal void RemoveAccount(AccountViewModel account)
        {
            // CRITICAL: Cancel any running syncs BEFORE removing the account
            // This prevents the deleted account from syncing in the background
            var accountPage = OpenAccountPages.FirstOrDefault(a => a.Account.Email == account.Email);
            if (accountPage != null && accountPage.ViewModel != null)
            {
                System.Console.WriteLine($"RemoveAccount: Canceling IMAP sync for {account.Email}");
                accountPage.ViewModel.CancelImapSync();
            }
            
            // Clear CurrentAccountPage if it's the account being deleted
            if (EmailMasterPage.CurrentAccountPage != null && 
                EmailMasterPage.CurrentAccountPage.Account.Email == account.Email)
            {
                EmailMasterPage.CurrentAccountPage = null;
                System.Console.WriteLine($"RemoveAccount: Cleared CurrentAccountPage for {account.Email}");
            }
            
            OpenAccountPages.RemoveAll(a => a.Account.Email == account.Email);
            account.Remove();
            accounts.RemoveAll(a => a.Email == account.Email);
            AccountList.DataContext = null;
            AccountList.DataContext = Accounts;
        }

        internal AccountViewModel GetAccount(string openaccount)
        {
            foreach (var account in Accounts)
            {
                if (account.Email == openaccount)
                    return account;
            }
            return null;
        }

        // the X on the page that goes back to the previous tab
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EmailMasterPage.MasterPage.runCommand("Close", null);
        }
        //Delete Acount
        private void DeleteAccount_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("remove this account", "this can not be undone", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                var btnsender = sender as Button;
                var account = btnsender.DataContext as AccountViewModel;
                if (account == null)
                    return;
                EmailMasterPage.MasterPage.RemoveAccount(account);
            }
        }
        internal void LogEvent(EmailAccountViewModel model, string strEvent)
        {
            if (strEvent.StartsWith("("))
                return;

            foreach (var account in Accounts)
            {
                if (account.Email == model.UserName)
                {
                    account.LastLogEvent = strEvent;
                    break;
                }
            }
            return;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            var expander = sender as System.Windows.Controls.Expander;
            var account = expander.DataContext as AccountViewModel;
            if (account != null)
            {
                var page = GetAccountPage(account);
                AccountFrame.Navigate(page);
            }
        }

        internal void AddAccount(AccountViewModel account)
        {
            if (Accounts.Any(a => a.Email == account.Email))
                return;
            account.LastTimeSelected = DateTime.Now;
            accounts.Add(account);
            AccountList.ItemsSource = null;
            AccountList.ItemsSource = Accounts;
        }
    }
}
