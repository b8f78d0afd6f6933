using System;
using System.Reflection;
using System.Text;
using AppTurismo.Model.Elements;
using AppTurismo.Services;
using Plugin.GoogleAnalytics;
using Xamarin.Forms;

namespace AppTurismo.Utility
{
    public static class HtmlGenerator
    {
        /// <summary>
        /// The {{...}} tokens are not valid CSS and must be replaced before use. String.Replace
        /// substitutes every occurrence, including the one inside the commented-out border rule.
        /// </summary>
        private const string HTML_STYLE = @"<link href=""https://fonts.googleapis.com/css?family=Open+Sans"" rel=""stylesheet"">
        <style>
        body {
            margin: 0px;
            font-family: 'Open Sans', sans-serif;
            color: #333333;
        }
        #headerImage {
            width: 100%;
        }
        .extraImage {
            width: 100%;
        }
        #titleSection {
            text-align: left;
            margin: 1em;
            
        }
        #titleSection #title {
            display: inline-block;
            font-family: 'Open Sans', sans-serif;
            /*border-bottom: 2px solid {{backgroundColor}};*/
            font-size: x-large;
            /*text-transform: uppercase;*/
        }
        #titleSection #subtitle {
            color: #999999;
            margin-top: 0.25em;
            font-size: large;
        }
        #contentSection {
            margin: 0 1em 0.5em 1em;
            {{white-space-mode}}
            /*font-size: small;*/
        }
        #location {
            font-family: 'Open Sans', sans-serif;
            text-align: center;
            margin-top: 1em;
        }
        #location a {
            display: inline-block;
            text-decoration: none;
            background-color: {{backgroundColor}};
            border-radius: 2em;
            color: #FFFFFF;
            padding: 0.25em 1em;
        }
        #location a:active {
            opacity: 0.75;
        }
        #multimedia {
            text-align: center;
            margin-bottom: -0.25em;
            margin-top: -3em;
            margin-left: 0.75em;
            margin-right: 0.75em;
            display: flex;
            flex-wrap: wrap;
            justify-content: space-between;
        }
        .multimedia {
            background-color: {{backgroundColor}};
            font-family: 'Roboto Slab', serif;
            text-align: center;
            display: inline-block;
            min-width: 6em;
            margin: 0.25em;
            flex: 1;
        }
        .multimedia a {
            display: inline-block;
            width:100%;
            text-decoration: none;
            
            color: #FFFFFF;
            padding: 0.25em 0em;
        }
        .multimedia a:active {
            opacity: 0.75;
        }
        .multimedia img {
            max-height: 3em;
            padding:0;
            margin:0;
        }
        .multimedia div {
            margin-left: 0.25em;
            margin-right: 0.25em;
        }
        </style>";

        /// <summary>
        /// Writes the page in a fixed order: the head with title and styles, an optional header
        /// image, a second style block, and two nested inset containers. The containers hold the
        /// optional map link, the title section, the main text and any extra images. A null element
        /// yields an empty string instead of a page.
        /// </summary>
        public static string GenerateHtmlContent(DetailElement element, bool preWrapContent = false)
        {
            if (element == null)
            {
                return String.Empty;
            }


            bool beaconImagePresent = false;

            // Only the first seven characters of the colour's Hex string are used. A longer string
            // is cut to that length, and one shorter than seven characters makes Substring throw
            // ArgumentOutOfRangeException.
            string pageStyle = HTML_STYLE.Replace("{{backgroundColor}}", element.Aspect.BackgroundColor.Hex.Substring(0, 7));

            // When true, the content section keeps the line breaks and runs of spaces in MainText.
            // Otherwise the token is replaced by nothing, so no rule is emitted.
            if (preWrapContent)
            {
                pageStyle = pageStyle.Replace("{{white-space-mode}}", "white-space: pre-wrap;");
            }
            else
            {
                pageStyle = pageStyle.Replace("{{white-space-mode}}", "");
            }


            StringBuilder sb = new StringBuilder();
            sb.Append(@"<!DOCTYPE html><html><head><meta name=""viewport"" content=""width=device-width, initial-scale=1.0""><title>" + element.Title + @"</title>" + pageStyle + @"</head><body>");

            if (!string.IsNullOrEmpty(element.HeaderImage))
            {
                sb.Append(string.Format("<img id=\"headerImage\" src=\"{0}\">", GenerateImageSrc(element.HeaderImage)));
            }
            // This block comes after the header image and overrides the body background with grey.
            // #inset is shifted up 1em, so the white card overlaps the bottom of the header image.
            sb.Append(@"
                <style>
                body {
                    background-color: #F4F4F4;
                }
                #inset {
                    position:relative;
                    top: -1em;
                    padding: 0.5em;
                    padding-top: 0em;
                    margin: 0em;
        
                }
                #inset2 {
                    margin: 0em;
                    padding:0em;
                    background-color: white;
                    padding-bottom: 0.5em;
                    margin-bottom: -1em;
                }
                </style>
            ");


            sb.Append(@"<div id=""inset""><div id=""inset2"">");

            // The link targets a custom-scheme address instead of a web page, and its label is
            // fixed Italian text.
            if (element.IsPositionPresent)
            {
                sb.Append(@"<div id=""location""><a href=""evvitix://location"">Guarda sulla mappa</a></div>");
            }

            if (beaconImagePresent)
            {
                sb.Append(@"<div style=""font-size: small; display: inline-block; height:2em; border-bottom: 1px solid #f88b39; margin:1rem;""><img style=""height: 1.5em; margin-right:0.5em; vertical-align: middle;"" src=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAACYAAAAmCAIAAAAnX375AAAACXBIWXMAAAsTAAALEwEAmpwYAAAAB3RJTUUH4gYcDhIdE7s8rgAACDxJREFUWMO1WF2MVtUVXWuf+83IjDLKBBGYEQe1QJo4k1EqhEapVIKRoMamxjbRhyZNbWIibROT+kCaxgftjz6o9aUPbf1JU42pCD4gATVjFBEGYyxFfjodzUwpP8owDPPde/bqwzl3ZkTwrTf5vtx7v3vu3mfvtdbe+6MkzDwEEQAIFwwSKcDgkpEABBAQAAftS2vhACQSBHGh45w1iASTPRkBCoIJSF8CBCWPVL9VAFwQJEoiv84eAH5ll1EMaYmk7K+gU6N+eADDe6oTQzj1n9AccwaEVnTMC51Xha4+XLNas+cRft6dfL3JdHv6RnlkF3Y975/tZSwJB0xmLNpIqnka9EpGgwlY2F9864fWs1Jfu89zTU5ZFMBjBye3PxmGd7uo1rbiGzf5lSvCFUt56UJYQbjc+fmoRj/yofergwM2OeZQ6LrO1j5sc3oubNIViaAIhJneVYObseNxd1fbZY3l91vv+tiYZXDC4AIlGmc6WJ2N+zb7+3/SmZNiCGs2Fr13nQMuwQjQpQROCtmkEN98Kn7wAkX03hlWP2CNixNsyOlgCLIcFMuogXt5Vjufrva9AqjRf4/d8hCmYEECDlg2OWMZ4s6n4u6/oGgP6x4JS9cAkCJqTAGeVgKW3U6XioIRdAAH3ii3Pkpvsu/expqfzgCUA2aJDwBICqgGN8cPXkDRHu5+PCz9DgAJYJixORMKwCAY0zZNimJIQTDClny3uOt3sBYOvlgOvgqYMr0s0c1IJBDx2EHseJxiWPdI6O6XBDgzUysAVDpP64X6nAyUEwA9eREW9Tdu+6W7fOcTOj5EQIi1FEjwHNLJ7U+6O3rvDEvXAEbSZcoBKb4MO6TcSEixBNOTli5FcMmtoe8Oq6q47THQyZDkycikMyiP7ArDu9R2WVj9QI4njASVPEN60QwFQo5QUqZMZkfyUoqE3fygt3fq00E//B4S2pGykrK063lXaCy/3xoXJ7wkpc1CSghgOV7+YzsPDWhsBAAvmW9Xr+Cy21i0gDlNtb7SFNlyUbH8vrjj99Xu51oWr0z6TEWHSV8cbf7x+ygarQ+8hmJWrewVUKTnBGh4j2/Z5OMnJBngQAAiENrnhvWb0N3PKfIJoktmgKqz8Q8bqnLioh+/jEvmAIXJKJgfHmAsG9feFBuzUqkgkPNX22v+7Wc+foKCgUIMZEyUGz9WvrRRw3uQBTZVIzM4CDRa7NpVBi8/eVsoppOE4T2Ex0UrDJ74ngtHwkc15ls2mUqTJBdBhCinZKAoxbLa8iuVzUSDOrT116JVlMJnezNiCUCqTgwBFq5YOoOzABO8UH68I+3PJZgBEGkgyUxbmk7/N378egqPstMJJbL5SyTp+JGaJAnup0ZkxksX0jVtMvPBeWggq78ZALhTkuQJJXLIKeDIQA1dTyQGEBnQcbmb+RejrHkJAKE5zqINVoD53azLimAaGzFAqNKPJCVLou4KoindPHWM8Ahk9aW7YIDYwkYbyomprsAlOQNJwkUTlFyZ1pesxw2H0v6MlaNBMrBpgCQRUgQsoBIhRNW0JmWajpuBRhKhVc3T7k7BINcMfQFs9oIAxBQ9QGSEgU5vCoEpwa7Q0Z31QeA0rSFEb05YY9aXe5+OeQDs89EpUGV9SR3Q4htjtkVIBkKFKYItGdqSG7F4RbqYwqpgDuHkiCFy9nxNmRQQOq+qAI1+lEQEcAJwkS6Ay24L7XMNJkJmDpdFIaTeQYiUwqxOW7aOcCJ4kkuBcoIY2e+kOns4ZZKu0NVHgw+9D6WqYlKEMT9QtIT1mxQKCQYGMGSC0iHIzKzY8CiLlkQBA6koAjQK5dC7wSK7+rKsAwCJa1abUB0cQHWWJJLGJhakT3d/8b0nePHcKPeEKjO4HGD73HDPs+z6Zkq1cr7rkh4neeDNSkW4eiVqWXeBmD0PC/vt071x3+Zww92ZxQn9NWfY3df40V/jx6/jyIBOHYNi6OgOi1fYsnUsWhxKyggYVAGFCMJ932YvJ+zK69mxIL9Niu6VFOOhd87+ZmXzmdtjc1wuuaQoSYqudJ5OVF+eey5Fd89LXS5pcqz5zO0Tv/12PPROviOZxARo61kZuq7TmZPa+XQOaC4YtSDU8CYQYUAlOBQhS6CVDCQUKYBOoHrrWY4fxYJ+W3xjruSA1X2kibC1D4uh2veKHXijVgHLPBMgMRdnD/CIgjIypBSSzM0KAgjB4v5tvvflGNpb1z4EKStaAtiU7zanJ6zZCGhy66P+rz1ZfhLg6ZwebwwyU6z5RygKEIq0PwH69wfV1l/D2LhlI+f0OC0n+qvDQ9F7V6P/HnozvvJz/XMbBSeFKBnkSYySfpIhi7hqfDLVEPP928qXNppXuv5e690AySCxnunOnUnSHLL9KQ6+6K7Qd0e46UG0XpQSlraVFBWiMfUAU1Ofo3mmeutZ3/syjLr+3tabfwKGqV4ntebnNwl4Ofiq73zCqsrbO4vl91nvejRaMsQZLNUmIvWQJiJO+od/j+/9meNHY2hv3LLRejdgxiCm1KMzXNAkYDo+FLc9pk8HAbKl3a5dhUWrbP4SdFwOawVciDg5gpH95dC7PPCmlxNiwMK+1lt/wTmLoNzMV0ABdzAB5zwm06RQD5fuh9+rdj/nwx8acmWGmRptJnhzwhCdDBYrFdbdX9zwA1t8IySnWZKFqarlRALgV0w6ZHmMRaz7XcPY0fKTt8Nne3X8iH8xinLCAWvM4uz56uxhV1+4eiU7FiAjth6q8nAN8zSH2/nny9RG1MR3ps6BleqGnec+XydiupWf8Z9Dluv8r0C4MHz+j8f/ACBGG5jOef+WAAAAAElFTkSuQmCC""><span style=""vertical-align: middle"">Comune servito da Beacon</span></div>");
            }

            sb.Append(@"<div id=""titleSection"">");

            // MainTitle, MainSubtitle and MainText are appended as they are, so any markup they
            // contain is rendered. A null value adds nothing between the tags.
            sb.Append(@"<div id=""title"">" + element.MainTitle + @"</div>");
            sb.Append(@"<div id=""subtitle"">" + element.MainSubtitle + @"</div>");

            sb.Append("</div>");
            sb.Append(@"<div id=""contentSection"">" + element.MainText + @"</div>");

            // A null list is skipped. Each address becomes a full-width img tag in list order,
            // placed after the main text.
            if (element.ExtraImages != null)
            {
                foreach (string imageUrl in element.ExtraImages)
                {
                    sb.Append(string.Format("<img class=\"extraImage\" src=\"{0}\">", GenerateImageSrc(imageUrl)));
                }
            }
            // Closes inset2, inset, body and html, matching the two divs opened before the
            // location link.
            sb.Append("</div></div></body></html>");

            return sb.ToString();
        }

        private static object GenerateImageSrc(string imageUrl)
        {
            if (!string.IsNullOrEmpty(imageUrl) && imageUrl.StartsWith("resource://"))
            {
                string resource = imageUrl.Replace("resource://", "");
                byte[] resourceFileContent = ReadResourceFile(resource);
                // A missing resource gives null and an empty one gives zero bytes. Both lead to an
                // empty string, which produces an img with an empty src.
                if (resourceFileContent != null && resourceFileContent.Length > 0)
                {
                    string base64String = Convert.ToBase64String(ReadResourceFile(resource));

                    string content_type = "image/png";
                    // The ending is checked ignoring case. photo.JPG or photo.jpeg give
                    // image/jpeg, while any other ending, including .gif, falls back to image/png.
                    if (imageUrl.ToLower().EndsWith("jpg") || imageUrl.ToLower().EndsWith("jpeg"))
                    {
                        content_type = "image/jpeg";
                    }
                    return "data:" + content_type + "; base64," + base64String;
                }

                return string.Empty;
            }

            return imageUrl;
        }

        /// <summary>
        /// Loads a manifest resource from the assembly containing this class into one array sized
        /// by the stream's Length. Returns null when no resource has that name or when opening or
        /// reading throws.
        /// </summary>
        private static byte[] ReadResourceFile(string path)
        {
            try
            {
                byte[] bytes = null;

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
                {
                    if (stream != null)
                    {
                        long size = stream.Length;
                        bytes = new byte[size];
                        stream.Read(bytes, 0, (int)size);
                    }
                }

                return bytes;
            }
            catch (Exception)
            {
                return null;
            }
        }

        
        /// <summary>
        /// Produces the about page with the same head and template substitutions but only the main
        /// text in the body, with no header image, insets, map link or title section. Pre-wrapping
        /// follows the element's PreWrapText flag instead of a parameter.
        /// </summary>
        public static string GenerateHtmlContent(AboutElement element)
        {
            if (element == null)
            {
                return String.Empty;
            }


            string css = HTML_STYLE;
            css = css.Replace("{{backgroundColor}}", element.Aspect.BackgroundColor.Hex.Substring(0, 7));
            
            if (element.PreWrapText)
            {
                css = css.Replace("{{white-space-mode}}", "white-space: pre-wrap;");
            }
            else
            {
                css = css.Replace("{{white-space-mode}}", "");
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(@"<!DOCTYPE html><html><head><meta name=""viewport"" content=""width=device-width, initial-scale=1.0""><title>" + element.Title + @"</title>" + css + @"</head><body>");

            sb.Append(@"<div id=""contentSection"">" + element.MainText + @"</div>");

            sb.Append("</body></html>");

            return sb.ToString();
        }
    }
}
