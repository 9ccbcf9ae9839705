/*
 * Registration dialog that sends the account fields as a query-string request through Inet.Get and
 * turns the server reply into a message box. Login, password and e-mail are required. Name, city
 * and country are optional and are sent even when empty. Only a positive numeric reply sets
 * DialogResult to OK. Every other outcome leaves the form open so the user can try again.
 */
using System;
using System.Windows;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Drawing;

namespace gps
{
    public class FormRegister : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lLogin;
        /// <summary>
        /// Public so the entered login and password can be read from outside the form.
        /// </summary>
        public System.Windows.Forms.TextBox tbLogin;
        private System.Windows.Forms.Label lPassword;
        public System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lInfoReq;
        private System.Windows.Forms.Label lInfoAdd;
        private System.Windows.Forms.Label lEMail;
        private System.Windows.Forms.TextBox tbEMail;
        private System.Windows.Forms.Label lCountry;
        private System.Windows.Forms.ComboBox cbCountry;
        private System.Windows.Forms.Label lName;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.Label lCity;
        private System.Windows.Forms.TextBox tbCity;
        private System.Windows.Forms.TextBox tbName;

        public FormRegister()
        {
            InitializeComponent();
            // This is text, not a list item. If no country is chosen, this placeholder string is
            // what gets sent as the country.
            cbCountry.Text = "- Please choose -";
        }

        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
         private void InitializeComponent()
        {
            this.lLogin = new System.Windows.Forms.Label();
            this.tbLogin = new System.Windows.Forms.TextBox();
            this.lPassword = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.btnRegister = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lInfoReq = new System.Windows.Forms.Label();
            this.lInfoAdd = new System.Windows.Forms.Label();
            this.lEMail = new System.Windows.Forms.Label();
            this.tbEMail = new System.Windows.Forms.TextBox();
            this.lCountry = new System.Windows.Forms.Label();
            this.cbCountry = new System.Windows.Forms.ComboBox();
            this.lName = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.lCity = new System.Windows.Forms.Label();
            this.tbCity = new System.Windows.Forms.TextBox();
            // 
            // lLogin
            // 
            this.lLogin.Location = new System.Drawing.Point(8, 24);
            this.lLogin.Size = new System.Drawing.Size(56, 20);
            this.lLogin.Text = "Login:";
            // 
            // tbLogin
            // 
            this.tbLogin.Location = new System.Drawing.Point(96, 24);
            this.tbLogin.Size = new System.Drawing.Size(120, 20);
            this.tbLogin.Text = "";
            this.tbLogin.GotFocus += new System.EventHandler(this.tbLogin_GotFocus);
            // 
            // lPassword
            // 
            this.lPassword.Location = new System.Drawing.Point(8, 48);
            this.lPassword.Size = new System.Drawing.Size(72, 20);
            this.lPassword.Text = "Password:";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(96, 48);
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(120, 20);
            this.tbPassword.Text = "";
            this.tbPassword.GotFocus += new System.EventHandler(this.tbPassword_GotFocus);
            // 
            // btnRegister
            // 
            this.btnRegister.Location = new System.Drawing.Point(32, 200);
            this.btnRegister.Text = "Register";
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(128, 200);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lInfoReq
            // 
            this.lInfoReq.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lInfoReq.Location = new System.Drawing.Point(16, 0);
            this.lInfoReq.Size = new System.Drawing.Size(208, 20);
            this.lInfoReq.Text = "Required Information:";
            this.lInfoReq.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lInfoAdd
            // 
            this.lInfoAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lInfoAdd.Location = new System.Drawing.Point(40, 96);
            this.lInfoAdd.Size = new System.Drawing.Size(160, 20);
            this.lInfoAdd.Text = "Additional Information:";
            this.lInfoAdd.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lEMail
            // 
            this.lEMail.Location = new System.Drawing.Point(8, 72);
            this.lEMail.Size = new System.Drawing.Size(56, 20);
            this.lEMail.Text = "E-Mail:";
            // 
            // tbEMail
            // 
            this.tbEMail.Location = new System.Drawing.Point(48, 72);
            this.tbEMail.Size = new System.Drawing.Size(168, 20);
            this.tbEMail.Text = "";
            this.tbEMail.GotFocus += new System.EventHandler(this.tbEMail_GotFocus);
            // 
            // lCountry
            // 
            this.lCountry.Location = new System.Drawing.Point(8, 168);
            this.lCountry.Size = new System.Drawing.Size(56, 20);
            this.lCountry.Text = "Country:";
            // 
            // cbCountry
            // 
            this.cbCountry.Items.Add("United States of America");
            this.cbCountry.Items.Add("Canada");
            this.cbCountry.Items.Add("Australia");
            this.cbCountry.Items.Add("France");
            this.cbCountry.Items.Add("Germany");
            this.cbCountry.Items.Add("Italy");
            this.cbCountry.Items.Add("Netherlands");
            this.cbCountry.Items.Add("Switzerland");
            this.cbCountry.Items.Add("Spain");
            this.cbCountry.Items.Add("Afghanistan");
            this.cbCountry.Items.Add("Albania");
            this.cbCountry.Items.Add("Algeria");
            this.cbCountry.Items.Add("American Samoa");
            this.cbCountry.Items.Add("Andorra");
            this.cbCountry.Items.Add("Angola");
            this.cbCountry.Items.Add("Anguilla");
            this.cbCountry.Items.Add("Antarctica");
            this.cbCountry.Items.Add("Antigua and Barbuda");
            this.cbCountry.Items.Add("Argentina");
            this.cbCountry.Items.Add("Armenia");
            this.cbCountry.Items.Add("Aruba");
            this.cbCountry.Items.Add("Australia");
            this.cbCountry.Items.Add("Austria");
            this.cbCountry.Items.Add("Azerbaijan");
            this.cbCountry.Items.Add("Bahamas");
            this.cbCountry.Items.Add("Bahrain");
            this.cbCountry.Items.Add("Bangladesh");
            this.cbCountry.Items.Add("Barbados");
            this.cbCountry.Items.Add("Belarus");
            this.cbCountry.Items.Add("Belgium");
            this.cbCountry.Items.Add("Belize");
            this.cbCountry.Items.Add("Benin");
            this.cbCountry.Items.Add("Bermuda");
            this.cbCountry.Items.Add("Bhutan");
            this.cbCountry.Items.Add("Bolivia");
            this.cbCountry.Items.Add("Bosnia and Herzegowina");
            this.cbCountry.Items.Add("Botswana");
            this.cbCountry.Items.Add("Bouvet Island");
            this.cbCountry.Items.Add("Brazil");
            this.cbCountry.Items.Add("British Indian Ocean Territory");
            this.cbCountry.Items.Add("Brunei Darussalam");
            this.cbCountry.Items.Add("Bulgaria");
            this.cbCountry.Items.Add("Burkina Faso");
            this.cbCountry.Items.Add("Burundi");
            this.cbCountry.Items.Add("Cambodia");
            this.cbCountry.Items.Add("Cameroon");
            this.cbCountry.Items.Add("Canada");
            this.cbCountry.Items.Add("Cape Verde");
            this.cbCountry.Items.Add("Cayman Islands");
            this.cbCountry.Items.Add("Central African Republic");
            this.cbCountry.Items.Add("Chad");
            this.cbCountry.Items.Add("Chile");
            this.cbCountry.Items.Add("China");
            this.cbCountry.Items.Add("Christmas Island");
            this.cbCountry.Items.Add("Cocos (Keeling) Islands");
            this.cbCountry.Items.Add("Colombia");
            this.cbCountry.Items.Add("Comoros");
            this.cbCountry.Items.Add("Congo");
            this.cbCountry.Items.Add("Cook Islands");
            this.cbCountry.Items.Add("Costa Rica");
            this.cbCountry.Items.Add("Cote D'Ivoire");
            this.cbCountry.Items.Add("Croatia"); // (Hrvatska)
            this.cbCountry.Items.Add("Cuba");
            this.cbCountry.Items.Add("Cyprus");
            this.cbCountry.Items.Add("Czech Republic");
            this.cbCountry.Items.Add("Denmark");
            this.cbCountry.Items.Add("Djibouti");
            this.cbCountry.Items.Add("Dominica");
            this.cbCountry.Items.Add("Dominican Republic");
            this.cbCountry.Items.Add("East Timor");
            this.cbCountry.Items.Add("Ecuador");
            this.cbCountry.Items.Add("Egypt");
            this.cbCountry.Items.Add("El Salvador");
            this.cbCountry.Items.Add("Equatorial Guinea");
            this.cbCountry.Items.Add("Eritrea");
            this.cbCountry.Items.Add("Estonia");
            this.cbCountry.Items.Add("Ethiopia");
            this.cbCountry.Items.Add("Falkland Islands");
            this.cbCountry.Items.Add("Faroe Islands");
            this.cbCountry.Items.Add("Fiji");
            this.cbCountry.Items.Add("Finland");
            this.cbCountry.Items.Add("France");
            this.cbCountry.Items.Add("French Guiana");
            this.cbCountry.Items.Add("French Polynesia");
            this.cbCountry.Items.Add("French Southern Territories");
            this.cbCountry.Items.Add("Gabon");
            this.cbCountry.Items.Add("Gambia");
            this.cbCountry.Items.Add("Georgia");
            this.cbCountry.Items.Add("Germany");
            this.cbCountry.Items.Add("Ghana");
            this.cbCountry.Items.Add("Gibraltar");
            this.cbCountry.Items.Add("Greece");
            this.cbCountry.Items.Add("Greenland");
            this.cbCountry.Items.Add("Grenada");
            this.cbCountry.Items.Add("Guadeloupe");
            this.cbCountry.Items.Add("Guam");
            this.cbCountry.Items.Add("Guatemala");
            this.cbCountry.Items.Add("Guinea");
            this.cbCountry.Items.Add("Guinea-Bissau");
            this.cbCountry.Items.Add("Guyana");
            this.cbCountry.Items.Add("Haiti");
            this.cbCountry.Items.Add("Heard and Mc Donald Islands");
            this.cbCountry.Items.Add("Honduras");
            this.cbCountry.Items.Add("Hong Kong");
            this.cbCountry.Items.Add("Hungary");
            this.cbCountry.Items.Add("Iceland");
            this.cbCountry.Items.Add("India");
            this.cbCountry.Items.Add("Indonesia");
            this.cbCountry.Items.Add("Iran");
            this.cbCountry.Items.Add("Iraq");
            this.cbCountry.Items.Add("Ireland");
            this.cbCountry.Items.Add("Israel");
            this.cbCountry.Items.Add("Italy");
            this.cbCountry.Items.Add("Jamaica");
            this.cbCountry.Items.Add("Japan");
            this.cbCountry.Items.Add("Jordan");
            this.cbCountry.Items.Add("Kazakhstan");
            this.cbCountry.Items.Add("Kenya");
            this.cbCountry.Items.Add("Kiribati");
            this.cbCountry.Items.Add("Korea Democratic");
            this.cbCountry.Items.Add("South Korea");
            this.cbCountry.Items.Add("Kuwait");
            this.cbCountry.Items.Add("Kyrgyzstan");
            this.cbCountry.Items.Add("Lao People's Democratic Republic");
            this.cbCountry.Items.Add("Latvia");
            this.cbCountry.Items.Add("Lebanon");
            this.cbCountry.Items.Add("Lesotho");
            this.cbCountry.Items.Add("Liberia");
            this.cbCountry.Items.Add("Libyan Arab Jamahiriya");
            this.cbCountry.Items.Add("Liechtenstein");
            this.cbCountry.Items.Add("Lithuania");
            this.cbCountry.Items.Add("Luxembourg");
            this.cbCountry.Items.Add("Macau");
            this.cbCountry.Items.Add("Macedonia");
            this.cbCountry.Items.Add("Madagascar");
            this.cbCountry.Items.Add("Malawi");
            this.cbCountry.Items.Add("Malaysia");
            this.cbCountry.Items.Add("Maldives");
            this.cbCountry.Items.Add("Mali");
            this.cbCountry.Items.Add("Malta");
            this.cbCountry.Items.Add("Marshall Islands");
            this.cbCountry.Items.Add("Martinique");
            this.cbCountry.Items.Add("Mauritania");
            this.cbCountry.Items.Add("Mauritius");
            this.cbCountry.Items.Add("Mayotte");
            this.cbCountry.Items.Add("Mexico");
            this.cbCountry.Items.Add("Micronesia");
            this.cbCountry.Items.Add("Moldova");
            this.cbCountry.Items.Add("Monaco");
            this.cbCountry.Items.Add("Mongolia");
            this.cbCountry.Items.Add("Montserrat");
            this.cbCountry.Items.Add("Morocco");
            this.cbCountry.Items.Add("Mozambique");
            this.cbCountry.Items.Add("Myanmar");
            this.cbCountry.Items.Add("Namibia");
            this.cbCountry.Items.Add("Nauru");
            this.cbCountry.Items.Add("Nepal");
            this.cbCountry.Items.Add("Netherlands");
            this.cbCountry.Items.Add("Netherlands Antilles");
            this.cbCountry.Items.Add("New Caledonia");
            this.cbCountry.Items.Add("New Zealand");
            this.cbCountry.Items.Add("Nicaragua");
            this.cbCountry.Items.Add("Niger");
            this.cbCountry.Items.Add("Nigeria");
            this.cbCountry.Items.Add("Niue");
            this.cbCountry.Items.Add("Norfolk Island");
            this.cbCountry.Items.Add("Northern Mariana Islands");
            this.cbCountry.Items.Add("Norway");
            this.cbCountry.Items.Add("Oman");
            this.cbCountry.Items.Add("Pakistan");
            this.cbCountry.Items.Add("Palau");
            this.cbCountry.Items.Add("Panama");
            this.cbCountry.Items.Add("Papua New Guinea");
            this.cbCountry.Items.Add("Paraguay");
            this.cbCountry.Items.Add("Peru");
            this.cbCountry.Items.Add("Philippines");
            this.cbCountry.Items.Add("Pitcairn");
            this.cbCountry.Items.Add("Poland");
            this.cbCountry.Items.Add("Portugal");
            this.cbCountry.Items.Add("Puerto Rico");
            this.cbCountry.Items.Add("Qatar");
            this.cbCountry.Items.Add("Reunion");
            this.cbCountry.Items.Add("Romania");
            this.cbCountry.Items.Add("Russian Federation");
            this.cbCountry.Items.Add("Rwanda");
            this.cbCountry.Items.Add("Saint Helena");
            this.cbCountry.Items.Add("Saint Kitts and Nevis");
            this.cbCountry.Items.Add("Saint Lucia");
            this.cbCountry.Items.Add("Saint Pierre and Miquelon");
            this.cbCountry.Items.Add("Saint Vincent and the Grenadines");
            this.cbCountry.Items.Add("Samoa");
            this.cbCountry.Items.Add("San Marino");
            this.cbCountry.Items.Add("Sao Tome and Principe");
            this.cbCountry.Items.Add("Saudi Arabia");
            this.cbCountry.Items.Add("Senegal");
            this.cbCountry.Items.Add("Seychelles");
            this.cbCountry.Items.Add("Sierra Leone");
            this.cbCountry.Items.Add("Singapore");
            this.cbCountry.Items.Add("Slovakia (Slovak Republic)");
            this.cbCountry.Items.Add("Slovenia");
            this.cbCountry.Items.Add("Solomon Islands");
            this.cbCountry.Items.Add("Somalia");
            this.cbCountry.Items.Add("South Africa");
            this.cbCountry.Items.Add("South Georgia and South Sandwich");
            this.cbCountry.Items.Add("Spain");
            this.cbCountry.Items.Add("Sri Lanka");
            this.cbCountry.Items.Add("Sudan");
            this.cbCountry.Items.Add("Suriname");
            this.cbCountry.Items.Add("Svalbard and Jan Mayen Islands");
            this.cbCountry.Items.Add("Swaziland");
            this.cbCountry.Items.Add("Sweden");
            this.cbCountry.Items.Add("Switzerland");
            this.cbCountry.Items.Add("Syrian Arab Republic");
            this.cbCountry.Items.Add("Taiwan");
            this.cbCountry.Items.Add("Tajikistan");
            this.cbCountry.Items.Add("Tanzania");
            this.cbCountry.Items.Add("Thailand");
            this.cbCountry.Items.Add("Togo");
            this.cbCountry.Items.Add("Tokelau");
            this.cbCountry.Items.Add("Tonga");
            this.cbCountry.Items.Add("Trinidad and Tobago");
            this.cbCountry.Items.Add("Tunisia");
            this.cbCountry.Items.Add("Turkey");
            this.cbCountry.Items.Add("Turkmenistan");
            this.cbCountry.Items.Add("Turks and Caicos Islands");
            this.cbCountry.Items.Add("Tuvalu");
            this.cbCountry.Items.Add("Uganda");
            this.cbCountry.Items.Add("Ukraine");
            this.cbCountry.Items.Add("United Arab Emirates");
            this.cbCountry.Items.Add("United Kingdom");
            this.cbCountry.Items.Add("United States Minor Outlying Islands");
            this.cbCountry.Items.Add("United States of America");
            this.cbCountry.Items.Add("Uruguay");
            this.cbCountry.Items.Add("Uzbekistan");
            this.cbCountry.Items.Add("Vanuatu");
            this.cbCountry.Items.Add("Vatican City State (Holy See)");
            this.cbCountry.Items.Add("Venezuela");
            this.cbCountry.Items.Add("Vietnam");
            this.cbCountry.Items.Add("Virgin Islands (British)");
            this.cbCountry.Items.Add("Virgin Islands (U.S.)");
            this.cbCountry.Items.Add("Wallis and Futuna Islands");
            this.cbCountry.Items.Add("Western Sahara");
            this.cbCountry.Items.Add("Yemen");
            this.cbCountry.Items.Add("Yugoslavia");
            this.cbCountry.Items.Add("Zaire");
            this.cbCountry.Items.Add("Zambia");
            this.cbCountry.Items.Add("Zimbabwe");
            this.cbCountry.Location = new System.Drawing.Point(72, 168);
            this.cbCountry.Size = new System.Drawing.Size(144, 21);
            this.cbCountry.GotFocus += new System.EventHandler(this.cbCountry_GotFocus);
            // 
            // lName
            // 
            this.lName.Location = new System.Drawing.Point(8, 120);
            this.lName.Size = new System.Drawing.Size(72, 20);
            this.lName.Text = "Full Name:";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(72, 120);
            this.tbName.Size = new System.Drawing.Size(144, 20);
            this.tbName.Text = "";
            this.tbName.GotFocus += new System.EventHandler(this.tbName_GotFocus);  
            // 
            // lCity
            // 
            this.lCity.Location = new System.Drawing.Point(8, 144);
            this.lCity.Size = new System.Drawing.Size(48, 20);
            this.lCity.Text = "City:";
            // 
            // tbCity
            // 
            this.tbCity.Location = new System.Drawing.Point(72, 144);
            this.tbCity.Size = new System.Drawing.Size(144, 20);
            this.tbCity.Text = "";
            // 
            // FormRegister
            // 
            this.Controls.Add(this.tbCity);
            this.Controls.Add(this.lCity);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.lName);
            this.Controls.Add(this.cbCountry);
            this.Controls.Add(this.lCountry);
            this.Controls.Add(this.tbEMail);
            this.Controls.Add(this.lEMail);
            this.Controls.Add(this.lInfoAdd);
            this.Controls.Add(this.lInfoReq);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.tbLogin);
            this.Controls.Add(this.lLogin);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Text = "Register";
        }
        #endregion

        private void btnRegister_Click(object sender, EventArgs e)
        {
            // The non-short-circuit & evaluates all three comparisons, which is harmless here.
            // Only the empty string is rejected, so a value of spaces passes.
            if (tbLogin.Text!="" & tbPassword.Text!="" & tbEMail.Text!="")
            {
                // Each user field is escaped with Uri.EscapeDataString so that '&', '=' or spaces
                // cannot split the query; for example, login "a b&c" becomes "a%20b%26c". The
                // device ID is appended without escaping.
                string strReqURL = 
                    "i.aspx?" +
                    "a=r" +
                    "&l=" + Uri.EscapeDataString(tbLogin.Text) + 
                    "&p=" + Uri.EscapeDataString(tbPassword.Text) + 
                    "&e=" + Uri.EscapeDataString(tbEMail.Text) +
                    "&n=" + Uri.EscapeDataString(tbName.Text) +
                    "&c=" + Uri.EscapeDataString(tbCity.Text) +
                    "&cn=" + Uri.EscapeDataString(cbCountry.Text) +
                    "&d=" + FormMain.m_DeviceID;
                
                // The fixed reply words are tested first. Any other reply is parsed as an integer,
                // and only a value above zero counts as success; other text is a registration error.
                string strRet = Inet.Get(strReqURL);
                int code;
                if (strRet == "ALREADY")
                {
                    MessageBox.Show("You're already registered under this name. Please login.");
                }
                else if (strRet == "ID")
                {
                    MessageBox.Show("You cannot create additional accounts until membership subscrition. Please visit http://www.zalrevo.com web " +
                                    "site for additional information about subscription plans and prices."); 
                }
                else if (strRet == "ERROR")
                {
                    MessageBox.Show("Registration server error. Please make sure that your PocketPC can open web pages in Internet Explorer.");
                }
                else if (int.TryParse(strRet, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out code) && code>0)
                {
                    // Setting DialogResult to OK closes the modal dialog. The failure branches do
                    // not set it, so the form stays open for another attempt.
                    MessageBox.Show("Registration successful. Please login.");
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show("Registration error.");
                }
            }
            else
            {
                MessageBox.Show("Please enter your login, password and E-Mail address at least for registration.");
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Sets the result to Cancel before Close so that the caller sees Cancel.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void tbLogin_GotFocus(object sender, EventArgs e)
        {
        }

        private void tbPassword_GotFocus(object sender, System.EventArgs e)
        {
        }
				
        private void tbName_GotFocus(object sender, System.EventArgs e)
        {
        }

        private void tbEMail_GotFocus(object sender, System.EventArgs e)
        {
        }

        private void cbCountry_GotFocus(object sender, System.EventArgs e)
        {
        }
    }
}
