/*
 * A phone page that connects the user to Twitter through an embedded browser and can post a tweet.
 * The constructor chooses what to show: a no-network panel, or the signed-in or signed-out view
 * based on Twitter.Context, and it attaches the browser handlers. Sign-in asks Twitter for a
 * sign-in URI and loads it in Browser. Browser_Navigating watches for the callback URI, stops the
 * browser from loading it and hands it to Twitter.SignIn. OnNavigatedTo reads the autoTweet and
 * appName query values; when autoTweet is true, sign-in starts at once, and a successful sign-in
 * is followed by a tweet and a return to the previous page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows.Media.Imaging;

namespace WindowsPhoneApp
{   
    public partial class TwitterConnectPage : PhoneApplicationPage
    {
        /// <summary>
        /// When true, a successful sign-in tweets and goes back instead of showing the signed-in
        /// view.
        /// </summary>
        private bool autoTweet;
        /// <summary>
        /// Copied from the appName query value in OnNavigatedTo.
        /// </summary>
        private string appName;

        public TwitterConnectPage()
        {
            InitializeComponent();

            // Skipping this in the design tool keeps the designer from checking the network or
            // Twitter state.
            if (DesignerProperties.IsInDesignTool == false)
            {
                // With no network, the browser handlers are never attached, so the callback URI
                // can never be caught on this page.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {                    
                    SignedOutPanel.Visibility = Visibility.Collapsed;
                    NoNetworkPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    Browser.Loaded += Browser_Loaded;
                    Browser.Navigating += Browser_Navigating;
                    Browser.Navigated += Browser_Navigated;

                    // A session already signed in goes straight to the signed-in view without
                    // opening the browser.
                    if (Twitter.Context.IsSignedIn)
                    {
                        ShowAsSignedIn();
                    }
                    else
                    {
                        ShowAsSignedOut();
                    }
                }
            }
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Fields change only when their key is present. "TRUE" or "True" enables autoTweet,
            // while any other value, such as "yes", sets it to false.
            if (this.NavigationContext.QueryString.ContainsKey("autoTweet"))
            {
                this.autoTweet = (this.NavigationContext.QueryString["autoTweet"].Equals("true", StringComparison.InvariantCultureIgnoreCase));
            }
            if (this.NavigationContext.QueryString.ContainsKey("appName"))
            {
                this.appName = this.NavigationContext.QueryString["appName"];
            }

            // The title is hidden and sign-in is started directly, without the user pressing the
            // button.
            if (autoTweet)
            {
                // hide the title
                TitleTextBlock.Visibility = Visibility.Collapsed;
                
                // automatically sign in
                SignIn_Click(this, null);               
            }
        }
        
        private void ShowAsSignedOut()
        {
            // ui
            SignedInPanel.Visibility = Visibility.Collapsed;
            SignedOutPanel.Visibility = Visibility.Visible;

            // app bar
            this.ApplicationBar.IsVisible = false;
        }
        private void ShowAsSignedIn()
        {
            // ui
            TweetNowButton.Visibility = Visibility.Visible;
            UserNameTextBlock.Text = Twitter.Context.UserName;
            // The avatar is fetched over the network from a URL built from the current user name.
            AvatarImage.Source = new BitmapImage(new Uri("http://api.twitter.com/1/users/profile_image/" + Twitter.Context.UserName + "?size=bigger"));
            SignedOutPanel.Visibility = Visibility.Collapsed;
            SignedInPanel.Visibility = Visibility.Visible;

            // app bar
            this.ApplicationBar.IsVisible = true;
        }
        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            // The sign-in button stays disabled until the browser control has loaded, because
            // sign-in navigates that browser.
            SignInButton.IsEnabled = true;
        }
        private void Browser_Navigating(object sender, NavigatingEventArgs e)
        {            
            // Every navigation shows progress, and Browser_Navigated hides it when the page
            // arrives.
            ShowProgress("Loading...");

            // The callback URI marks the end of the Twitter sign-in flow. Cancelling it keeps the
            // browser from loading that address, and the URI is passed to SignIn instead.
            if (Twitter.IsCallbackUri(e.Uri))
            {
                e.Cancel = true;
                                
                ShowProgress("Finalizing connection to Twitter...");
                
                // Stays hidden until the next Navigated event makes it visible again.
                Browser.Visibility = Visibility.Collapsed;
                                    
                Twitter.SignIn(e.Uri,
                   (string data) =>
                   {
                       HideProgress();
                       
                       if (autoTweet)
                       {                           
                            // tweet executed automatically
                            TweetNow_Click(this, null);

                            // Goes back right after starting the tweet, without waiting for its
                            // success or failure callback.
                            this.NavigationService.GoBack();
                       }
                       else
                       {                           
                            // user must manually tweet
                            ShowAsSignedIn();
                       }
                   },
                   (Exception ex) =>
                   {
                       HideProgress();

                       Twitter.ReportException(ex);
                   }
                );
            }
        }
        private void Browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            Browser.Visibility = Visibility.Visible; 
            
            HideProgress();
        }        
        private void SignOut_Click(object sender, EventArgs e)
        {           
            Twitter.SignOut();            
            // Twitter state is cleared before the page returns to the signed-out view and hides
            // the app bar.
            ShowAsSignedOut();
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            ShowProgress("Launching Twitter sign in page...");
            
            SignedOutPanel.Visibility = Visibility.Collapsed;
                                    
            Twitter.GetSignInUri(
               (Uri uri) =>
               {
                   HideProgress();

                   // Each page of the sign-in flow passes through Browser_Navigating until the
                   // callback URI appears.
                   Browser.Navigate(uri);
               },
               (Exception ex) =>
               {
                   HideProgress();

                   Twitter.ReportException(ex);
               }
            );
        }

        /// <summary>
        /// All operations share one progress panel, so the latest text wins and any HideProgress
        /// call hides it.
        /// </summary>
        private void ShowProgress(string text)
        {
            ProgressBarText.Text = text;
            ProgressPanel.Visibility = Visibility.Visible; 
        }

        private void HideProgress()
        {
            ProgressPanel.Visibility = Visibility.Collapsed;
        }
        private void Done_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
        private void TweetNow_Click(object sender, RoutedEventArgs e)
        {            
            ShowProgress("Tweeting...");

            // The button is hidden so the same tweet cannot be sent twice while one is pending.
            // This code does not show it again afterwards.
            TweetNowButton.Visibility = Visibility.Collapsed;
            
            string tweet = "I just scored ";

            Twitter.Tweet(tweet,
               (string data) =>
               {
                   HideProgress();
               },
               (Exception ex) =>
               {
                   HideProgress();

                   // if sign-in has failed,  switch to signed-out view
                   if (Twitter.Context.IsSignedIn == false)
                   {
                       ShowAsSignedOut();
                   }

                   Twitter.ReportException(ex);
               }
            );
        }
    }
}
