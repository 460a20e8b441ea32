/*
 * Shows a licence agreement window. Its text is built from fixed lines and then, when a language
 * set is loaded, replaced by localized text from shared parameter arrays. On load, the window
 * picks which accept and reject buttons to show from acceptance flags held in TallaTiaParameters.
 * Accepting sets those flags, saves the application parameters and closes the window; rejecting
 * closes it and shuts down the whole application. Each handler catches its own exceptions and
 * writes them to the log at level 4 under this class's name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TallaTia
	{
	/// <summary>
	/// Interaction logic for Agreement.xaml
	/// </summary>
	public partial class Agreement : Window
		{
		/// <summary>
		/// Source name that every method below passes to Log.applogg.
		/// </summary>
		static string programName = "Agreement";
		public static Queue<string> AsmLoads = new Queue<string>();
		int i;
		string todo = "";
		bool isFormLoaded;
		public Agreement(string ToDo)
			{
			todo = ToDo;
			InitializeComponent();
			}
	
		private void Window_Loaded(object sender, RoutedEventArgs e)
			{
			try
				{
				// The built-in text is written first so that setLanguageText can clear and replace
				// it; in the reverse order the fixed text would be appended after the localized
				// one.
				setUserLicenceAgreement();
				// sets language on parameterview
				setLanguageText();
				// A valid and accepted licence leaves accept visible but disabled and hides
				// reject; otherwise both buttons are shown.
				if (TallaTiaParameters.currentUserLicenceValid && TallaTiaParameters.currentUserAcceptedLicence)
					{
					this.buttonRejectAgreement.Visibility = Visibility.Hidden;
					this.buttonAcceptLicenseAgreement.IsEnabled = false;
					}
				else
					{
                    this.buttonAcceptLicenseAgreement.Visibility = Visibility.Visible;
                    this.buttonRejectAgreement.Visibility = Visibility.Visible;
                    }
				// Either accepted flag, checked here or at the last step, hides both buttons and
				// so overrides the branch above. Example: an invalid licence with
				// currentUserAcceptedLicence true shows both buttons in the else branch, then
				// hides both at the final check.
				if (TallaTiaParameters.currentParameters.currentUserAgreementAccepted)
					{
                    this.buttonAcceptLicenseAgreement.Visibility = Visibility.Hidden;
                    this.buttonRejectAgreement.Visibility = Visibility.Hidden;
					}

				isFormLoaded = true;
				// user accepted licence
				// Need to remove buttons
				if (TallaTiaParameters.currentUserAcceptedLicence)
					{
                    this.buttonAcceptLicenseAgreement.Visibility = Visibility.Hidden;
                    this.buttonRejectAgreement.Visibility = Visibility.Hidden;
					}
				}
			catch (Exception ex)
				{
				Log.applogg(4, programName, "Window_Loaded()", ex.Message.ToString());
				}
			}
		void setUserLicenceAgreement()
			{
			try
				{
				// Uses += so the lines are added to whatever text the box already holds; line
				// breaks are written as \r\n.
				textBox_AgreementText.Text += "\r\nBrukeravtale. \r\n";
				textBox_AgreementText.Text += "\r\nLånometeret er program som viser fakta om et lån, ";
				textBox_AgreementText.Text += "hvor lenge varer det, hvor mye koster det, ";
				textBox_AgreementText.Text += "hva skjer hvis betingelser endres, osv. ";
				textBox_AgreementText.Text += "Lånometeret viser hvordan et lån ”forløper” i en bank.  ";
				textBox_AgreementText.Text += "Lånometeret er laget på samme måte som systemene bankene bruker. ";
				textBox_AgreementText.Text += "Metodene som benyttes er de som er mest brukt i finansnæring.  ";
				textBox_AgreementText.Text += "Økonomisk og matematisk teori som benyttes er bygget på ";
				textBox_AgreementText.Text += "faglitratur fra Norges Handelshøyskole (NHH)";
				textBox_AgreementText.Text += "\r\nLånometeret er testet og sammenlignet med tilsvarende program ";
				textBox_AgreementText.Text += "og er et ”Best Tool” av sitt slag.  ";
				textBox_AgreementText.Text += "Likevel kan det hende at programmet kan gjøres bedre ";
				textBox_AgreementText.Text += "og mulige feil rettes opp.  ";
				textBox_AgreementText.Text += "Dersom det ønskes justeringer, endringer eller tilføyinger ";
				textBox_AgreementText.Text += "til lånometeret tas disse i mot med takk.";
				textBox_AgreementText.Text += "\r\nOpphavsretthaver gir ingen garantier, ";
				textBox_AgreementText.Text += "tar intet ansvar, skyld, byrder eller liknende for beregninger fra Lånometeret.  ";
				textBox_AgreementText.Text += "Det er brukerens eget ansvar å påse at beregninger og presentasjoner er rett. ";
				textBox_AgreementText.Text += "Den som har kjøpt programmet har rett til ";
				textBox_AgreementText.Text += "å bruke det med alle dets fasiliteter.  ";
				textBox_AgreementText.Text += "Referanse til produktet kan også gjøres. ";
				textBox_AgreementText.Text += "\r\nOpphavsretthaver, Per Olsen kan kontaktes. ";
				}
			catch (Exception ex)
				{
				Log.applogg(4, programName, "setUserLicenceAgreement()", ex.Message.ToString());
				}
			}
		private void buttonAcceptLicenseAgreement_Click(object sender, RoutedEventArgs e)
			{
			try
				{
				// All three flags are set before saving so the saved parameters already hold the
				// acceptance.
				TallaTiaParameters.currentUserAcceptedLicence= true;
				TallaTiaParameters.currentParameters.AgreementAccepted = true;
				TallaTiaParameters.currentParameters.currentUserAgreementAccepted = true;
				TallaTiaParameters.saveApplicationParameters();
				this.Close();
				}
			catch (Exception ex)
				{
				Log.applogg(4, programName, "buttonAcceptLicenseAgreement_Click()", ex.Message.ToString());
				// Closes the window even when setting flags or saving throws, so a click always
				// dismisses it.
				this.Close();
				}
			}
		private void buttonRejectAgreement_Click(object sender, RoutedEventArgs e)
			{
			try
				{
				// Shutdown stops the whole application, not just this window.
				this.Close();
				Application.Current.Shutdown();
				}
			catch (Exception ex)
				{
				Log.applogg(4, programName, "buttonRejectAgreement_Click()", ex.Message.ToString());
				}
			}
		void setLanguageText()
			{
			try
				{
				// Without a loaded language set, the built-in agreement text and the button labels
				// from the markup stay in place.
				if (TallaTiaParameters.languageFound == true)
					{
					// If reading the description entry throws after this clear, the box is left
					// empty and the error is logged.
					textBox_AgreementText.Text = string.Empty;
					textBox_AgreementText.Text = TallaTiaParameters.DescriptionTextArray[109].ToString();
					buttonAcceptLicenseAgreement.Content = TallaTiaParameters.LongTextArray[111].ToString();
					buttonRejectAgreement.Content = TallaTiaParameters.LongTextArray[112].ToString();
					}
				}
			catch (Exception ex)
				{
				Log.applogg(4, programName, "setLanguageText()", ex.Message.ToString());
				}
			}
		}
	}
