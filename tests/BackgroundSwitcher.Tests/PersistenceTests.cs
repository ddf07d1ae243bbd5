/*
 * Checks settings persistence and the helpers the providers share. A settings object holding one
 * entry of each kind of set is saved to XML, loaded into a new object and saved again. Enums are
 * read by name, and unreadable values fall back to the default. The SimpleJson parser is run on a
 * varied reply and on several malformed ones. The OAuth 1.0a signing in OauthBase is compared with
 * the specification's worked example.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// Creates a fresh document with a root named like the settings file's root, lets value
        /// write itself under that root and returns the whole text, so two saves can be compared as
        /// plain strings.
        /// </summary>
        static string SaveToText(XmlBase value)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("backgroundswitchersettings"));
            value.SaveToXml(doc, doc.DocumentElement);
            return doc.OuterXml;
        }

        [Fact]
        public void SettingsWithSetsOfSeveralSourcesSurviveSaveAndLoad()
        {
            BackgroundSwitcherSettings settings = new BackgroundSwitcherSettings();
            settings.display_mode = Position.fourpicmontage;
            settings.next_hotkey = Keys.F9;
            settings.web_connection.proxy_port = "3128";
            settings.programs_to_stop_switching_for.Add("game");
            PicturesList list = new PicturesList("Beach & Sea");
            list.Enabled = false;
            list.pictures.Add(new BackgroundSwitcherSettingsPicture { Location = "/p/a.jpg", Identifier = "id-a", position = Position.center });
            // Leaves Identifier and position unset on this picture, so the round trip also covers
            // entries that carry only a location.
            list.pictures.Add(new BackgroundSwitcherSettingsPicture { Location = "/p/b.jpg" });
            settings.picture_lists.Add(list);
            settings.watch_folders.Add(new WatchFolder("/photos", false));
            // The angle brackets in the tag must survive XML escaping, and 29 February 2020 is a
            // leap day that has to load back as the same date.
            settings.flickr_profiles.Add(new FlickrProfile { flickr_mode = FlickrMode.Everyone, flickr_everyone_tag = "<sky>", flickr_custom_interesting_day = new DateTime(2020, 2, 29) });
            settings.pexels_photo_sets.Add(new PexelsPhotoSet { SearchType = PexelsSearchType.FeaturedCollection, FeaturedCollection = new PexelsCollection { Id = "c1", Title = "Dogs", PhotoCount = 5 } });
            settings.rss_feeds.Add(new RSSFeedSet("http://feeds.example/a.rss", false));
            settings.smugmug_photo_sets.Add(new SmugMugPhotoSet { Mode = SmugMugMode.SpecificAlbum });

            string saved = SaveToText(settings);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(saved);
            BackgroundSwitcherSettings loaded = new BackgroundSwitcherSettings();
            loaded.LoadFromXml(doc.DocumentElement);

            // saving what was loaded gives the same file: nothing lost or changed on the way
            Assert.Equal(saved, SaveToText(loaded));
            Assert.Equal(Position.fourpicmontage, loaded.display_mode);
            Assert.Equal("3128", loaded.web_connection.proxy_port);
            Assert.Equal(new[] { "/p/a.jpg", "/p/b.jpg" }, loaded.picture_lists[0].pictures.ConvertAll(p => p.Location));
            Assert.Equal(Position.center, loaded.picture_lists[0].pictures[0].position);
            Assert.False(loaded.picture_lists[0].Enabled);
            Assert.False(loaded.watch_folders[0].Enabled);
            Assert.Equal("<sky>", loaded.flickr_profiles[0].flickr_everyone_tag);
            Assert.Equal(new DateTime(2020, 2, 29), loaded.flickr_profiles[0].flickr_custom_interesting_day);
            Assert.Equal("Dogs", loaded.pexels_photo_sets[0].FeaturedCollection.Title);
            Assert.Equal("http://feeds.example/a.rss", loaded.rss_feeds[0].URL);
            Assert.Equal(SmugMugMode.SpecificAlbum, loaded.smugmug_photo_sets[0].Mode);
        }

        [Fact]
        public void EnumsAreStoredByNameAndUnreadableValuesKeepTheDefault()
        {
            XmlDocument doc = new XmlDocument();
            // monitor_to_draw_on is given "many", which is not a number, so the default of 1
            // stays; display_mode is given by the name "tile" rather than by a number.
            doc.LoadXml("<s><display_mode>tile</display_mode><monitor_to_draw_on>many</monitor_to_draw_on><check_for_updates>false</check_for_updates></s>");
            BackgroundSwitcherSettings loaded = new BackgroundSwitcherSettings();
            loaded.LoadFromXml(doc.DocumentElement);

            Assert.Equal(Position.tile, loaded.display_mode);
            Assert.Equal(1, loaded.monitor_to_draw_on);
            Assert.False(loaded.check_for_updates);
            // Saving writes the enum back by its name.
            Assert.Contains("<display_mode>tile</display_mode>", SaveToText(loaded));
        }

        [Fact]
        public void JsonRepliesParseIntoObjectsArraysNumbersAndStrings()
        {
            // One reply covers an integer, a null, an exponent, a number beyond long, escapes
            // including a surrogate pair, nested objects, an empty array, a boolean and CRLF
            // between tokens.
            string reply = "{ \"page\": 2, \"next_page\": null, \"ratio\": -1.5e2, \"big\": 12345678901234567890,\r\n" +
                           "  \"photos\": [ { \"id\": 7, \"alt\": \"Caf\\u00e9 \\\"A\\\" \\\\ b\\/c\\n\\ud83d\\ude00\", \"src\": { \"large\": \"http://x/7.jpg\" } }, [], true ] }";
            object parsed;
            Assert.True(SimpleJson.TryDeserializeObject(reply, out parsed));

            JsonObject json = (JsonObject)parsed;
            // Whole numbers come back boxed as long, so the expected value has to be 2L; an int 2
            // would not be equal.
            Assert.Equal(2L, json["page"]);
            Assert.Null(json["next_page"]);
            // -1.5e2 is -1.5 × 100 = -150, read as a double.
            Assert.Equal(-150.0, json["ratio"]);
            // 12345678901234567890 is above long.MaxValue (9223372036854775807), so it is read as
            // a double instead.
            Assert.Equal(12345678901234567890.0, json["big"]);
            JsonArray photos = (JsonArray)json["photos"];
            Assert.Equal(3, photos.Count);
            JsonObject photo = (JsonObject)photos[0];
            Assert.Equal("7", photo["id"].ToString());
            Assert.Equal("Café \"A\" \\ b/c\n\U0001F600", photo["alt"]);
            Assert.Equal("http://x/7.jpg", ((JsonObject)photo["src"])["large"]);
            Assert.Empty((JsonArray)photos[1]);
            Assert.Equal(true, photos[2]);

            // what Google.cs posts is the object's text: it reads back the same
            object again;
            Assert.True(SimpleJson.TryDeserializeObject(json.ToString(), out again));
            // Reading the text back and writing it again gives identical text.
            Assert.Equal(json.ToString(), again.ToString());
        }

        /// <summary>
        /// The cases are: empty text, HTML, valid JSON followed by extra text, an unterminated
        /// string, an unclosed array and a missing colon; each must fail and leave parsed null.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<html>Bad gateway</html>")]
        [InlineData("{\"a\": 1} trailing")]
        [InlineData("{\"a\": \"unterminated}")]
        [InlineData("[1, 2")]
        [InlineData("{\"a\" 1}")]
        public void TextThatIsNotJsonIsRefused(string reply)
        {
            object parsed;
            Assert.False(SimpleJson.TryDeserializeObject(reply, out parsed));
            Assert.Null(parsed);
        }

        /// <summary>The signing as Flickr.cs and SmugMug.cs use it, with the spec's keys.</summary>
        class SpecExample : OauthBase
        {
            protected override string ConsumerKey => "dpf43f3p2l4k3l03";

            protected override string ConsumerSecret => "kd24iq12o263ja94";

            /// <summary>
            /// The method is always GET, and token_secret is the second half of the HMAC-SHA1 key;
            /// the first half is the consumer secret.
            /// </summary>
            public string Sign(string url, NameValueCollection parameters, string token_secret)
            {
                return OAuthCalculateSignature("GET", url, parameters, token_secret);
            }

            public string Header(NameValueCollection parameters)
            {
                return OAuthCalculateAuthHeader(parameters);
            }
        }

        [Fact]
        public void OAuthSignatureMatchesTheWorkedExampleOfTheSpecification()
        {
            // OAuth Core 1.0a, appendix A.5: GET photos with file and size in the query
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("oauth_consumer_key", "dpf43f3p2l4k3l03");
            parameters.Add("oauth_token", "nnpp935s01sl7vtp");
            parameters.Add("oauth_signature_method", "HMAC-SHA1");
            parameters.Add("oauth_timestamp", "1191242096");
            parameters.Add("oauth_nonce", "kllo9940pd9333jh");
            parameters.Add("oauth_version", "1.0");
            SpecExample oauth = new SpecExample();

            // The query's file and size parameters must be folded into the signed base string
            // along with the oauth parameters, or the expected value does not come out.
            string signature = oauth.Sign("http://photos.example.net/photos?file=vacation.jpg&size=original", parameters, "pfkkdhi9sl3r4s00");

            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
            parameters.Add("oauth_signature", signature);
            // Inside the header the Base64 signature is percent-encoded: + becomes %2B, / becomes
            // %2F and = becomes %3D.
            Assert.Contains("oauth_signature=\"tR3%2BTy81lMeYAr%2FFid0kMTYa%2FWM%3D\"", oauth.Header(parameters));
        }
    }
}
