/*
 * Wraps one MySqlConnection that the constructor opens and every query method then shares.
 * GetWishToken reads one tToken row into a WishTokenEntry. Category search starts at getPortal: it
 * matches the search text against category names in portal_categories, then calls
 * getSearchResults, which runs search for an exact EAN match on portal and for LIKE matches on
 * five joined text tables. getPortalcatNames then maps each hit through portal_mapping to the
 * requested marketplace and fetches its full category path, and getForeignCategories repeats the
 * name match on other marketplaces and maps the ids back. GetCategories reads one level of the
 * category tree and getAll reads all of it. The category methods close the connection, or close
 * and reopen it, after each command, and many steps swallow errors and return whatever they had
 * collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MySql.Data.MySqlClient;
using Draderel.Common.Interface;
using Draderel.Utils;


namespace Draderel.Common
{
    public class MySQL : IDisposable
    {
        /// <summary>
        /// Shared by every method and opened on demand. Dispose sets it to null, and only
        /// GetWishToken checks for null, so the other query methods must not be called after
        /// Dispose.
        /// </summary>
        public MySqlConnection connection;

        /// <summary>
        /// A failed Open is only logged as a warning, so the object is still built with a closed
        /// connection. The query methods try to open it again when they run.
        /// </summary>
        public MySQL(string myConnectionString)
        {
            connection = new MySqlConnection(myConnectionString);
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                Draderel.Common.Logging.Log.Warning(ex);
            }
        }

        /// <summary>
        /// If Dispose has already set connection to null, Close throws and the empty catch absorbs
        /// it. The catch also covers any error while closing during finalization.
        /// </summary>
        ~MySQL()
        {
            try
            {
                connection.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Nulls the field only after a successful Dispose, so a second call does nothing. If
        /// Dispose throws, the field is kept and the error is logged verbosely.
        /// </summary>
        public void Dispose()
        {
            if (connection != null)
            {
                try
                {
                    connection.Dispose();
                    connection = null;
                }
                catch (Exception ex)
                {

                    Draderel.Common.Logging.Log.Verbose(ex);
                }
            }
        }

        /// <summary>
        /// Returns null for a merchantId that TextUtils.HasContent rejects, for a disposed object,
        /// or when the connection cannot be brought into a usable state. Otherwise it returns a new
        /// entry, which stays unfilled when no row matches. The connection is left open afterwards.
        /// </summary>
        public WishTokenEntry GetWishToken(string merchantId)
        {
            if (!TextUtils.HasContent(merchantId, false))
            {
                return null;
            }

            if (this.connection == null)
            {
                return null;
            }


            // Any error from Open propagates to the caller here. The following state check only
            // catches a connection that opened without an exception but is not usable.
            if (this.connection.State != System.Data.ConnectionState.Open)
            {
                this.connection.Open();
            }

            if (this.connection.State == System.Data.ConnectionState.Broken || this.connection.State == System.Data.ConnectionState.Closed)
            {
                return null;
            }


            var command = connection.CreateCommand();

            command.CommandText = "SELECT * FROM tToken WHERE cMerchantId = @merchantId";
            command.Parameters.AddWithValue("@merchantId", merchantId);

            var reader = command.ExecuteReader();

            WishTokenEntry result = new WishTokenEntry();

            // Every matching row overwrites the same entry, so when several rows share a merchant
            // id the last one read wins.
            while (reader.Read())
            {
                // get expiry
                DateTime expiryDate = DateTime.Now.AddDays(30);
                DateTime.TryParse(reader.GetValue(2).ToString(), out expiryDate);

                // The reads are positional against SELECT *, so the tToken column order must stay
                // merchant id, user id, expiry, token type, access token, refresh token.
                result.MerchantId = reader.GetValue(0).ToString();
                result.MerchantUserId = reader.GetValue(1).ToString();
                result.ExpiryTime = expiryDate;
                result.TokenType = WishTokenEntry.ParseTokenType(reader.GetValue(3).ToString());
                result.AccessToken = reader.GetValue(4).ToString();
                result.RefreshToken = reader.GetValue(5).ToString();
            }

            reader.Close();
            reader.Dispose();
            command.Dispose();

            return result;
        }

        /// <summary>
        /// Quotes a value for use as a MySQL identifier by wrapping it in backticks and doubling
        /// any backtick inside it. For example, my`col becomes `my``col`. Marketplace names become
        /// column names this way, because parameters can only carry values, not column names.
        /// </summary>
        static string QuoteIdentifier(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Collects PortalID to marketplace hits and turns them into category path strings for
        /// marketplace. The searches run in a fixed order (EAN, MPN, ArtNr, Artikelname, Kategorie,
        /// Suchbegriffe), and a PortalID found earlier keeps its marketplace, so later searches
        /// never replace it.
        /// </summary>
        List<string> getSearchResults(String marketplace, String needle)
        {
            List<string> names = new List<string>();

            Dictionary<String, String> tempResult = new Dictionary<String, String>();

            // The EAN lookup runs only when the needle contains at least one digit. For example,
            // "4006381333931" or "abc1" trigger it and "shoe" does not.
            if (needle.Any(char.IsDigit))
            {
                var eanMatches = search("EAN", needle);
                foreach (var item in eanMatches)
                {
                    if (!tempResult.ContainsKey(item.Key))
                    {
                        tempResult.Add(item.Key, item.Value);
                    }
                }
            }

            var mpnMatches = search("MPN", needle);
            foreach (var item in mpnMatches)
            {
                if (!tempResult.ContainsKey(item.Key))
                {
                    tempResult.Add(item.Key, item.Value);
                }
            }

            var artNrMatches = search("ArtNr", needle);
            foreach (var item in artNrMatches)
            {
                if (!tempResult.ContainsKey(item.Key))
                {
                    tempResult.Add(item.Key, item.Value);
                }
            }

            var artikelnameMatches = search("Artikelname", needle);
            foreach (var item in artikelnameMatches)
            {
                if (!tempResult.ContainsKey(item.Key))
                {
                    tempResult.Add(item.Key, item.Value);
                }
            }

            var kategorieMatches = search("Kategorie", needle);
            foreach (var item in kategorieMatches)
            {
                if (!tempResult.ContainsKey(item.Key))
                {
                    tempResult.Add(item.Key, item.Value);
                }
            }

            var suchbegriffeMatches = search("Suchbegriffe", needle);
            foreach (var item in suchbegriffeMatches)
            {
                if (!tempResult.ContainsKey(item.Key))
                {
                    tempResult.Add(item.Key, item.Value);
                }
            }

            // Each search call closes the shared connection before returning, and
            // getPortalcatNames reopens it as needed.
            names.AddRange(getPortalcatNames(marketplace, tempResult));
            return names;
        }

        /// <summary>
        /// Resolves each hit to a category id on the requested marketplace, then reads that
        /// category's full path. A hit's own marketplace is compared case-insensitively and after
        /// trimming. For example, "Ebay " equals "ebay", so its PortalID is used directly.
        /// </summary>
        List<string> getPortalcatNames(String marketplace, Dictionary<String, String> tempResult)
        {
            List<string> names = new List<string>();
            foreach (var id in tempResult)
            {
                string pk;
                //get CategoryID if not same portal
                if (!id.Value.ToLower().Trim().Equals(marketplace.ToLower().Trim()))
                {
                    // For a hit from another marketplace, the column named after the requested
                    // marketplace is read from the portal_mapping row whose column for the hit's
                    // marketplace holds the PortalID. The last non-empty value read wins, and a
                    // failing query leaves pk empty, so that hit is skipped.
                    pk = String.Empty;
                    var query = String.Format("SELECT {0} FROM portal_mapping WHERE {1} = @key", QuoteIdentifier(marketplace), QuoteIdentifier(id.Value.ToLower().Trim()));
                    if (this.connection.State != System.Data.ConnectionState.Open)
                    {
                        this.connection.Open();
                    }
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = query;
                    command.Parameters.AddWithValue("@key", id.Key);
                    MySqlDataReader reader = null;
                    try
                    {
                        reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            if (reader.GetValue(0) != null && !String.IsNullOrEmpty(reader.GetValue(0).ToString()))
                            {
                                pk = reader.GetValue(0).ToString();
                            }
                        }
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (reader != null)
                        {
                            try
                            {
                                reader.Close();
                                reader.Dispose();
                            }
                            catch
                            {
                            }
                        }

                        if (command != null)
                        {
                            try
                            {
                                command.Dispose();
                            }
                            catch
                            {
                            }
                        }

                        // Closing here makes the following category query, or the next hit, reopen
                        // the connection through its state check.
                        if (this.connection != null)
                        {
                            this.connection.Close();
                        }
                    }

                }
                else
                {
                    pk = id.Key;
                }
                // Hits with no mapped id are dropped silently, so the result can hold fewer names
                // than tempResult has entries.
                if (pk != null && !String.IsNullOrEmpty(pk.Trim()))
                {

                    // Builds one path string per row: root_name, then each sub level prefixed with
                    // ": ". A NULL level turns its CONCAT into NULL, which IFNULL replaces with an
                    // empty string. For example, root "Home", sub_1 "Garden" and the rest NULL
                    // give "Home: Garden".
                    var categoriesQuery = @"SELECT CONCAT(root_name, IFNULL(CONCAT(': ',sub_1_name), ''), IFNULL(CONCAT(': ',sub_2_name), ''), IFNULL(CONCAT(': ',sub_3_name), ''), IFNULL(CONCAT(': ',sub_4_name), ''), IFNULL(CONCAT(': ',sub_5_name), ''), IFNULL(CONCAT(': ',sub_6_name), ''), IFNULL(CONCAT(': ',sub_7_name), ''), IFNULL(CONCAT(': ',sub_8_name), ''), IFNULL(CONCAT(': ',sub_9_name), ''), IFNULL(CONCAT(': ',sub_10_name), ''))  
                                FROM portal_categories WHERE marketplace = @marketplace AND id = @id";
                    if (this.connection.State != System.Data.ConnectionState.Open)
                    {
                        this.connection.Open();
                    }
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = categoriesQuery;
                    command.Parameters.AddWithValue("@marketplace", marketplace);
                    command.Parameters.AddWithValue("@id", pk);
                    MySqlDataReader reader = null;
                    try
                    {
                        reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // Every matching row is added, so duplicate rows give duplicate names.
                            // getPortal removes duplicates at the end.
                            names.Add(reader.GetValue(0).ToString());
                        }
                    }
                    catch
                    {

                    }

                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }

                    if (command != null)
                    {
                        command.Dispose();
                    }

                    if (this.connection != null)
                    {
                        this.connection.Close();
                    }

                }
            }


            return names;
        }

        /// <summary>
        /// Returns PortalID to Marketplace pairs for hits on one search column, keeping the first
        /// row per PortalID. Query errors are swallowed, so a failure yields whatever was read
        /// before it, possibly nothing. The connection is closed on return.
        /// </summary>
        Dictionary<String, String> search(string column, string needle)
        {
            var res = new Dictionary<String, String>();
            String query;
            if (column.Equals("EAN"))
            {
                // EAN needs an exact match. Grouping by PortalID returns one row per portal, and
                // the ordering lists the PortalIDs with the most matching rows first.
                query = "SELECT PortalID, Marketplace FROM portal WHERE EAN = @needle GROUP BY PortalID ORDER BY COUNT(PortalID) DESC";
            }
            else
            {
                var tableName = "";
                var targetColumn = "";
                switch (column)
                {
                    case "MPN":
                        {
                            tableName = "portalMPN";
                            targetColumn = "mpn";

                            break;
                        }
                    case "ArtNr":
                        {
                            tableName = "portalArtNr";
                            targetColumn = "artnr";
                            break;
                        }
                    case "Artikelname":
                        {
                            tableName = "portalArtikelname";
                            targetColumn = "artikelname";
                            break;
                        }
                    case "Kategorie":
                        {
                            tableName = "portalKategorie";
                            targetColumn = "kategorie";
                            break;
                        }
                    case "Suchbegriffe":
                        {
                            tableName = "portalSuchbegriff";
                            targetColumn = "suchbegriff";
                            break;
                        }
                }
                // The other columns use a substring match: a row of the side table counts when its
                // text column contains the needle anywhere and its portalpk points at the portal
                // row. For example, needle "bolt" matches "m8 bolt set".
                var joinStatement = String.Format("{0} b ON (b.{1} LIKE CONCAT('%', @needle, '%') AND a.id = b.portalpk)", tableName, targetColumn);
                query = String.Format("SELECT PortalID, Marketplace FROM portal a INNER JOIN {0}", joinStatement);
            }

            if (this.connection.State != System.Data.ConnectionState.Open)
            {
                this.connection.Open();
            }
            var command = connection.CreateCommand();
            command.CommandText = query;
            command.Parameters.AddWithValue("@needle", needle);
            MySqlDataReader reader = null;
            try
            {
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    if (!res.ContainsKey(reader.GetValue(0).ToString()))
                    {
                        res.Add(reader.GetValue(0).ToString(), reader.GetValue(1).ToString());
                    }
                }
            }
            catch
            {
            }
            if (reader != null)
            {
                reader.Close();
                reader.Dispose();
            }

            if (command != null)
            {
                command.Dispose();
            }

            if (this.connection != null)
            {
                this.connection.Close();
            }

            return res;
        }

        /// <summary>
        /// Works in three steps: find category ids on toLookPlattform whose name at any level
        /// contains searchstring, map them through portal_mapping to ids on plattform, then return
        /// the full path strings of those plattform categories. If either intermediate step yields
        /// no ids, the later queries are skipped and the list comes back empty. The connection is
        /// left open on return.
        /// </summary>
        List<string> getForeignCategories(string plattform, string toLookPlattform, string searchstring)
        {
            var foreignCategories = new List<string>();
            if (this.connection.State != System.Data.ConnectionState.Open)
            {
                this.connection.Open();
            }
            var command = connection.CreateCommand();

            List<string> relevantNewIds = new List<string>();
            string query = "SELECT id FROM portal_categories WHERE marketplace = @marketplace AND (sub_10_name LIKE @search "
                + "OR sub_9_name LIKE @search OR sub_8_name LIKE @search OR sub_7_name LIKE @search OR sub_6_name LIKE @search "
                + "OR sub_5_name LIKE @search OR sub_4_name LIKE @search OR sub_3_name LIKE @search OR sub_2_name LIKE @search "
                + "OR sub_1_name LIKE @search OR root_name LIKE @search)";
            command.CommandText = query;
            command.Parameters.AddWithValue("@marketplace", toLookPlattform);
            command.Parameters.AddWithValue("@search", "%" + searchstring + "%");
            var reader = command.ExecuteReader();

            while (reader.Read())
            {
                relevantNewIds.Add(reader.GetValue(0).ToString());
            }
            // The reader from the previous command is never closed directly. Closing and reopening
            // the connection gives the next command a fresh connection before it runs.
            this.connection.Close();
            this.connection.Open();
            if (relevantNewIds.Count > 0)
            {
                if (this.connection.State != System.Data.ConnectionState.Open)
                {
                    this.connection.Open();
                }
                var mapIdCommand = connection.CreateCommand();
                // Builds one OR term per found id, each with its own parameter. For example,
                // plattform "ebay", toLookPlattform "hood" and ids 12 and 40 give: SELECT `ebay`
                // FROM portal_mapping WHERE `hood` = @id0 OR `hood` = @id1.
                string mapIdQuery = String.Format("SELECT {0} FROM portal_mapping WHERE ", QuoteIdentifier(plattform.ToLower()));
                int j = 0;
                foreach (string newId in relevantNewIds)
                {
                    if (j > 0)
                        mapIdQuery += " OR ";
                    mapIdQuery += String.Format("{0} = @id{1}", QuoteIdentifier(toLookPlattform), j);
                    mapIdCommand.Parameters.AddWithValue("@id" + j, newId);
                    j++;
                }
                mapIdCommand.CommandText = mapIdQuery;
                var mapIds = new List<string>();
                var mapIdReader = mapIdCommand.ExecuteReader();
                while (mapIdReader.Read())
                {
                    // Rows whose mapping column is empty or whitespace are skipped, so categories
                    // that have no counterpart on plattform drop out here.
                    if (!String.IsNullOrEmpty(mapIdReader.GetValue(0).ToString().Trim()))
                    {
                        mapIds.Add(mapIdReader.GetValue(0).ToString());
                    }
                }
                this.connection.Close();
                this.connection.Open();
                if (mapIds.Count > 0)
                {
                    if (this.connection.State != System.Data.ConnectionState.Open)
                    {
                        this.connection.Open();
                    }
                    var finalSearchCommand = connection.CreateCommand();
                    string finalQuery = @"SELECT CONCAT(root_name, IFNULL(CONCAT(': ',sub_1_name), ''), IFNULL(CONCAT(': ',sub_2_name), ''), IFNULL(CONCAT(': ',sub_3_name), ''), IFNULL(CONCAT(': ',sub_4_name), ''), IFNULL(CONCAT(': ',sub_5_name), ''), IFNULL(CONCAT(': ',sub_6_name), ''), IFNULL(CONCAT(': ',sub_7_name), ''), IFNULL(CONCAT(': ',sub_8_name), ''), IFNULL(CONCAT(': ',sub_9_name), ''), IFNULL(CONCAT(': ',sub_10_name), '')) FROM portal_categories WHERE marketplace = @marketplace AND (";
                    finalSearchCommand.Parameters.AddWithValue("@marketplace", plattform);
                    int k = 0;
                    foreach (string mapId in mapIds)
                    {
                        if (k > 0)
                            finalQuery += " OR ";
                        // Uses the same numbered-parameter pattern as the mapping query, so the
                        // parameter count equals the number of mapped ids and the OR list is
                        // wrapped in the closing parenthesis added below.
                        finalQuery += string.Format("id = @id{0}", k);
                        finalSearchCommand.Parameters.AddWithValue("@id" + k, mapId);
                        k++;
                    }
                    finalQuery += ")";
                    finalSearchCommand.CommandText = finalQuery;
                    var finalSearch = finalSearchCommand.ExecuteReader();
                    while (finalSearch.Read())
                    {
                        foreignCategories.Add(finalSearch.GetValue(0).ToString());
                    }
                    this.connection.Close();
                    this.connection.Open();
                }
            }
            return foreignCategories;
        }

        /// <summary>
        /// Returns the sorted, distinct category paths for plattform that relate to searchstring.
        /// It combines three kinds of results: direct name matches in portal_categories,
        /// product-table hits mapped through getSearchResults, and matches found on five other
        /// marketplaces and mapped back by getForeignCategories.
        /// </summary>
        public List<string> getPortal(string plattform, string searchstring)
        {
            List<string> searchResults = new List<string>();
            //sql ignore restricted
            searchstring = searchstring.ToLower().Replace("truncate", "");
            // Each listed word and both quote characters are removed from the lowercased text
            // wherever they occur, even inside longer words. For example, "Selection" becomes
            // "ion", so the later LIKE matches use the reduced text.
            searchstring = searchstring.ToLower().Replace("delete", "");
            searchstring = searchstring.ToLower().Replace("select", "");
            searchstring = searchstring.ToLower().Replace("update", "");
            searchstring = searchstring.ToLower().Replace("join", "");
            searchstring = searchstring.ToLower().Replace("concat", "");
            searchstring = searchstring.ToLower().Replace("'", "");
            searchstring = searchstring.ToLower().Replace("\"", "");

            
            // Closes and reopens the connection first, so a reader left open by an earlier call
            // does not block this command.
            this.connection.Close();
            this.connection.Open();
            if (this.connection.State != System.Data.ConnectionState.Open)
            {
                this.connection.Open();
            }
            var command = connection.CreateCommand();
            // Same path-building SELECT as in getPortalcatNames, filtered to rows where the search
            // text appears in any of the eleven name levels.
            string query = @"SELECT CONCAT(root_name, IFNULL(CONCAT(': ',sub_1_name), ''), IFNULL(CONCAT(': ',sub_2_name), ''), IFNULL(CONCAT(': ',sub_3_name), ''), IFNULL(CONCAT(': ',sub_4_name), ''), IFNULL(CONCAT(': ',sub_5_name), ''), IFNULL(CONCAT(': ',sub_6_name), ''), IFNULL(CONCAT(': ',sub_7_name), ''), IFNULL(CONCAT(': ',sub_8_name), ''), IFNULL(CONCAT(': ',sub_9_name), ''), IFNULL(CONCAT(': ',sub_10_name), ''))  
                FROM portal_categories  WHERE marketplace = @marketplace AND (sub_10_name LIKE @search 
                OR sub_9_name LIKE @search OR sub_8_name LIKE @search OR sub_7_name LIKE @search OR sub_6_name LIKE @search 
                OR sub_5_name LIKE @search OR sub_4_name LIKE @search OR sub_3_name LIKE @search OR sub_2_name LIKE @search 
                OR sub_1_name LIKE @search OR root_name LIKE @search)";
            command.CommandText = query;
            command.Parameters.AddWithValue("@marketplace", plattform.ToLower());
            command.Parameters.AddWithValue("@search", "%" + searchstring + "%");
            var reader = command.ExecuteReader();
            while (reader.Read())
            {
                searchResults.Add(reader.GetValue(0).ToString());
            }

            this.connection.Close();

            //searchresults from marketplace
            searchResults.AddRange(getSearchResults(plattform.ToLower(), searchstring));

            //old rakuten categories
            String sourcePlattform = "rakuten";
            // A source marketplace is skipped when it equals the requested one, because its
            // categories are already covered by the direct query above.
            if (!plattform.ToLower().Equals(sourcePlattform))
            {
                var rakutenResults = getForeignCategories(plattform.ToLower(), sourcePlattform, searchstring);
                foreach (var res in rakutenResults)
                {
                    searchResults.Add(res);
                }
            }

            // hood categories
            sourcePlattform = "hood";
            if (!plattform.ToLower().Equals(sourcePlattform))
            {
                var hoodResults = getForeignCategories(plattform.ToLower(), sourcePlattform, searchstring);
                foreach (var res in hoodResults)
                {
                    searchResults.Add(res);
                }
            }

            //auvito categories
            sourcePlattform = "auvito";
            if (!plattform.ToLower().Equals(sourcePlattform))
            {
                var avitoResults = getForeignCategories(plattform.ToLower(), sourcePlattform, searchstring);
                foreach (var res in avitoResults)
                {
                    searchResults.Add(res);
                }
            }

            //ebay categories
            sourcePlattform = "ebay";
            if (!plattform.ToLower().Equals(sourcePlattform))
            {
                var ebayResults = getForeignCategories(plattform.ToLower(), sourcePlattform, searchstring);
                foreach (var res in ebayResults)
                {
                    searchResults.Add(res);
                }
            }

            //dawanda categories
            sourcePlattform = "dawanda";
            if (!plattform.ToLower().Equals(sourcePlattform))
            {
                var dawandaResults = getForeignCategories(plattform.ToLower(), sourcePlattform, searchstring);
                foreach (var res in dawandaResults)
                {
                    searchResults.Add(res);
                }
            }


            // Distinct removes paths reached through more than one route, and OrderBy then sorts
            // them with the default string comparer.
            return searchResults.Distinct().OrderBy(i => i).ToList();
        }

        /// <summary>
        /// Returns the distinct names at level ebene, where 0 means root_name and n means
        /// sub_n_name. For ebene above 0, the list is restricted to rows that share all higher
        /// levels with the category whose id is given. Any exception ends the method and returns
        /// what was collected so far, which is an empty list if id matches no row.
        /// </summary>
        public List<Category> GetCategories(string plattform, int ebene, String id)
        {
            List<Category> result = new List<Category>();

            try
            {
                string rules = String.Empty;
                var ruleParameters = new Dictionary<string, string>();
                if (ebene > 0)
                {
                    this.connection.Close();
                    this.connection.Open();
                    if (this.connection.State != System.Data.ConnectionState.Open)
                    {
                        this.connection.Open();
                    }
                    var subcatCommand = connection.CreateCommand();
                    subcatCommand.CommandText = @"SELECT * FROM portal_categories WHERE marketplace = @marketplace AND id = @id";
                    subcatCommand.Parameters.AddWithValue("@marketplace", plattform.ToLower());
                    subcatCommand.Parameters.AddWithValue("@id", id);
                    var subcatReader = subcatCommand.ExecuteReader();
                    List<string> subcats = new List<string>();
                    while (subcatReader.Read())
                    {
                        // The row is read positionally: columns 2, 4, …, 22 hold the eleven level
                        // names, root first. So subcats[0] is the root name and subcats[k] is the
                        // sub_k name. If no row matches, subcats stays empty and the indexing
                        // below throws.
                        for (int i = 2; i <= 22; i += 2)
                        {
                            subcats.Add((subcatReader.GetValue(i) ?? "").ToString());
                        }
                    }
                    this.connection.Close();
                    this.connection.Open();
                    // Adds one condition per higher level, from the deepest down. For example,
                    // ebene 2 gives " AND sub_1_name = @sub1 AND root_name = @sub0", with both
                    // values taken from the given category's row.
                    for (int i = ebene - 1; i >= 0; i--)
                    {
                        rules += String.Format(" AND {0} {1}", i > 0 ? String.Format("sub_{0}_name", i) : "root_name", subcats[i] != null ? String.Format("= @sub{0}", i) : "IS NULL");
                        if (subcats[i] != null)
                        {
                            ruleParameters.Add("@sub" + i, subcats[i]);
                        }
                    }

                }

                // Reading the id with each name means the caller gets an id it can pass back as id
                // with ebene + 1 to go one level deeper.
                string ebeneName = ebene == 0 ? "root_name" : String.Format("sub_{0}_name", ebene);
                String query = String.Format("SELECT id, {0} FROM portal_categories WHERE marketplace = @marketplace{1}", ebeneName, rules);
                this.connection.Close();
                this.connection.Open();
                if (this.connection.State != System.Data.ConnectionState.Open)
                {
                    this.connection.Open();
                }
                var command = connection.CreateCommand();
                command.CommandText = query;
                command.Parameters.AddWithValue("@marketplace", plattform.ToLower());
                foreach (var parameter in ruleParameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                var reader = command.ExecuteReader();
                List<string> names = new List<string>();
                while (reader.Read())
                {
                    try
                    {
                        Category cat = new Category();
                        cat.ID = (reader.GetValue(0) ?? "").ToString();
                        cat.Name = (reader.GetValue(1) ?? "").ToString();

                        // Empty names are skipped, and only the first id seen for each name is
                        // kept, because many rows share the same higher-level name.
                        if (cat.Name != null && !String.IsNullOrEmpty(cat.Name) && !names.Contains(cat.Name))
                        {
                            result.Add(cat);
                            names.Add(cat.Name);
                        }
                    }
                    catch
                    {
                    }
                }
                this.connection.Close();
                this.connection.Open();

            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Loads every category row of plattform, with its levels, into PortalCategory objects.
        /// plattform is compared exactly as passed, without lowercasing. Errors stop the read and
        /// return the rows built so far.
        /// </summary>
        public List<PortalCategory> getAll(string plattform)
        {
            List<PortalCategory> result = new List<PortalCategory>();

            try
            {
                this.connection.Close();
                this.connection.Open();
                if (this.connection.State != System.Data.ConnectionState.Open)
                {
                    this.connection.Open();
                }
                var command = connection.CreateCommand();
                command.CommandText = @"SELECT * FROM portal_categories WHERE marketplace = @marketplace";
                command.Parameters.AddWithValue("@marketplace", plattform);
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Column 0 goes to the constructor and column 1 becomes the ID. The columns
                    // after that come in eleven name/id pairs: (2,3), (4,5) … (22,23).
                    PortalCategory cat = new PortalCategory(reader.GetValue(0).ToString());
                    cat.ID = reader.GetValue(1).ToString();
                    for (int i = 2; i <= 22; i += 2)
                    {
                        Category ebene = new Category
                        {
                            Name = (reader.GetValue(i) ?? "").ToString(),
                            ID = (reader.GetValue(i + 1) ?? "").ToString()
                        };
                        // A NULL level reads as an empty name and is left out, so each category
                        // gets only the levels it actually has.
                        if (!String.IsNullOrEmpty(ebene.Name))
                        {
                            cat.AddSubCategory(ebene);
                        }

                    }

                    result.Add(cat);
                }
                this.connection.Close();
                this.connection.Open();

            }
            catch
            {

            }

            return result;



        }
    }
}
