/*
 * Connects shop data from the ERP side to the marketplace's REST API. It lists, updates and
 * removes units (the marketplace's offers) per article, pulls recent orders, marks order units as
 * sent or cancelled, and uploads CSV product feeds. OnCreate must run first: it loads the shop
 * settings into re and the keys that CreateRequest signs every call with, and it builds the
 * DotLiquid row template. For two specific licence keys, article add, set and delete are handed to
 * FeedUploadTask as feed-file entries instead of API calls. Every API response goes through a
 * Handle overload, which turns a non-2xx status into an ItemError list unless a handle callback
 * absorbs it by returning true.
 */
using Draderel.Common.Database.Unicorn;
using Draderel.Marketplace.Hitmeister.Exchange;
using System;
using System.IO;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Utils;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Draderel.Wawi.JTL.NewTable;
using Newtonsoft.Json;

namespace Draderel.Marketplace.Hitmeister
{
    /// <summary>
    /// Marketplace connector registered with the listed Features. Methods report through onSuccess
    /// and onError callbacks rather than return values, and several paths call neither one
    /// (assertion failures, absorbed errors, a disabled CSV listing).
    /// </summary>
    public class HitmeisterConnector : MarketplaceConnector
    {
        /// <summary>
        /// Regex character class that matches anything except an ASCII letter, digit, hyphen or
        /// whitespace. FixArtikelnummer deletes those characters, so "AB_12/3-x" becomes "AB123-x".
        /// </summary>
        private const string AlphaNumericMinus = "[^a-zA-Z0-9\\-\\s]";
        /// <summary>
        /// Filled by OnCreate from the shop's access settings and overwritten by
        /// ValidateCredentials. The authenticator in CreateRequest reads both fields when a request
        /// is sent, so a later overwrite changes the signature of every following call.
        /// </summary>
        private string clientKey = "";
        private string secretKey = "";
        /// <summary>
        /// Fixed public list of attribute names. GetAttributes does not fill or read it; that
        /// method builds its own list from the categories endpoint.
        /// </summary>
        public readonly List<string> Attributes = new List<string>{"ean", "title", "category", "description", "mpn", "picture", "list_price", "short_description", "additional_categories", "manufacturer", "target", "content_volume", "weight", "body_care_features", "quantity", "sun_protection_factor", "hair_colour", "material_composition", "performance", "colour", "contains_batteries", "length", "compatible_with_items", "waterproof", "compatible_with_manufacturer", "diameter", "diopter", "radius", "filling_capacity", "din_standard", "safety_guidelines", "grape_variety", "origin", "flavour", "vintage", "alcohol_content", "coffee_type", "decaffeinated", "light", "pattern", "clothing_size", "pant_size", "underbust_measurement", "cup_size", "socks_size", "shoe_size", "material", "ring_size", "hat_size", "glove_size", "belt_size", "display", "clockwork", "clock_face_colour", "watchstrap_colour", "width", "height", "depth", "mattress_hardness_grade", "form", "persons_count_max", "doors_count", "seat_height", "seat_depth", "energy_efficiency_class", "painting_motif", "artist", "bpjm_restriction", "fsk", "release_date", "media_storage_medium", "runtime", "actor", "director", "language", "subtitle", "sound_format", "film_genre", "music_format", "composer", "count_tracks", "tracks", "usk", "genre", "platforms", "isbn", "count_pages", "author", "binding", "books_genres", "reader", "operating_systems", "body_part", "size", "baby_size", "babyphone_range", "age_recommendation", "nappy_size", "weight_load_max", "jigsaw_pice_count", "jigsaw_motif", "eggs_count", "pasta_machine_type", "coffee_machine_features", "cups_count", "deep_fryer_features", "microwave_oven_features", "cooktop_count", "hotplate_technology", "stove_features", "cooktop", "air_flow", "cooler_features", "household_appliance_construction_type", "count_temperature_zone", "water_use", "place_settings_count", "sound_intensity", "knife_blade_length", "parts_count", "induction_compatible", "nonstick_coating", "papers_din_format", "grammage", "occasions", "illuminant_socket", "colour_temperature", "focal_min_length", "focal_max_length", "telescope_opening", "magnification", "lens_diameter", "dryer_technology", "washing_machine_capacity_max", "revolutions_per_minute", "operation_pressure_max", "temperature_max", "suitcase_features", "shell_type", "racket_game_site", "catching_glove_size", "hockey_stick_length", "helmet_size", "grip_strength", "sponge_thickness", "weatherproof", "tennis_stringing", "balance_point", "tennis_strings_construction", "engine_power", "bicycle_size", "bicycle_frame_size", "bicycle_suspension", "skiing_section", "boxing_glove_weight", "flywheel_mass", "ball_size", "squash_balls_size", "sewage_water_tank_filling_volume", "fesh_water_tank_filling_volume", "temperatur_min", "sports", "national_teams", "sport_clubs", "trip_length", "meals", "room_category", "engine_size", "rim_diameter", "rim_size", "offset", "bolt_circle", "tire_type", "car_radio_features", "screen_size", "channel_count", "compatible_with_key_number", "speed_reduction", "tinting", "battery_power", "paint_colour", "flowrate", "delivery_head", "grill_type", "cut_width", "cut_height_max", "split_pressure", "split_hub", "split_length_max", "wood_type", "winding", "breaking_load", "fire_class", "extinguishing_agents", "camera_pixel_max", "camera_features", "security_camera_features", "loading_capacity", "span_width", "voltage", "sandpaper_graining", "sword_length", "saw_blade_diameter", "cutting_depth_max", "planing_width_max", "milling_depth_max", "drum_volume", "magazine_capacity", "hammer_head_weight", "wrench_size", "working_height_max", "protective_mask_class", "working_width", "pump_pressure", "lift_max", "energy_source", "panelling", "map_material", "touchscreen", "tmc", "bluetooth", "papers_count", "print_process", "refresh_rate", "tv_features", "3d_capability", "display_technology", "hd_type", "screen_resolution_max", "wlan_possible", "projector_brightness", "projector_type", "projector_features", "aspect_ratio", "dvd_player_features", "blu_ray_player_features", "harddisk_capacity", "harddisk_recorder_features", "mediaplayer_features", "tv_receiver_features", "home_cinema_audio_channels", "home_cinema_features", "audio_power", "radio_features", "headset_features", "storage_size", "optical_zoom", "electronic_storage_media_compatibility", "operating_system", "mobile_features", "telephone_features", "battery_construction_type", "rechargeable_batteries_type", "compatible_with_battery_type", "processor_manufacturer", "memory_capacity", "graphic_manufacturer", "graphic_memory", "processor_clockrate", "laptop_features", "computer_connection", "computer_features", "processor_series", "processor_model", "tablet_features", "ebook_reader_features", "keyboard_layout", "dpi", "printer_features", "printer_technology", "printer_colours", "response_time", "monitor_features", "harddisk_form_factor", "harddisk_count", "electronics_storage_medium", "disk_drive_features", "graphic_card_slot", "graphic_features", "computer_form_factor", "mainboard_features", "processor_socket", "mainboard_chipset_manufacturer", "ram_storage_technology", "ram_features", "processor_core_count", "processor_features", "network_features", "case_features", "supported_mainboard_form_factors", "tv_cards_reception", "compatible_processor_sockets", "port_count", "wlan_speed"};
        /// <summary>
        /// Built in OnCreate. Its Header and HeaderHash are pushed to the feed service, and Render
        /// turns a HitmeisterUpdateArtikel into one semicolon-separated feed row.
        /// </summary>
        private DotLiquid dotLiquid;
        private HitmeisterShopSettings hitmeisterSettings;
        /// <summary>
        /// Set by CheckUploadResponse when the import endpoint's answer mentions a daily quota.
        /// UploadEan reads it right after posting a feed link to decide between onError and
        /// onSuccess.
        /// </summary>
        public bool csvLimitReached;
        public HitmeisterConnector(UShop shop) : base(shop, "Hitmeister", Features.Orders, Features.BestellStornierung, Features.BestellVersand, Features.ExchangeOrders, Features.SupportsVakoArtikelAffectingAction, Features.VarianteErzeugtEigenenArtikel, Features.Retourenunterstützung, Features.ArtikelUpload, Features.SupportsLivePriceAndStock)
        {
            // Clearing first leaves PayPal as the only supported payment type for this
            // marketplace.
            SupportedZahlungsarten.Clear();
            SupportedZahlungsarten.Add(Zahlungsart.Paypal);
        }

        /// <summary>
        /// Upper bound on pictures per article that the base connector can use when building
        /// uploads.
        /// </summary>
        public override int MaxPicturesOnMarketplace
        {
            get { return 50; }
        }

        /// <summary>
        /// Must run before any other member: it sets re, hitmeisterSettings, the two keys and
        /// dotLiquid. Other methods dereference these without null checks.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // re is the loaded shop settings object. Later methods read ShopInsteadOfTrigger,
            // BestellungZeitraum, FeedNameUploaded and HeaderHash from it, and save it back
            // through SettingsConnector.
            re = SettingsConnector.LoadSettings(unicorn, Shop);
            hitmeisterSettings = re.To<HitmeisterShopSettings>();

            var access = re.Access.To<HitmeisterAccess>();
            clientKey = access.ClientKey;
            secretKey = access.SecretKey;

            // The first argument is the row template with seven placeholders, and the second is
            // the header with the matching column names in the same order. Changing either one
            // changes HeaderHash, which makes the header check below resend it.
            dotLiquid = new DotLiquid("{{condition}};{{listingPrice}};{{unitId}};{{amount}};{{deliveryTime}};{{minimumPrice}};{{shippingGroup}}", "condition;listing_price;id_unit;amount;delivery_time;minimum_price;shipping_group");

            try
            {
                // Only these two licence keys use the feed-file path. For every other key this
                // block is skipped, and the API-based methods below do the work.
                if (licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-1") || licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-2"))
                {
                    // FeedNameUploaded is set and saved only inside the success callback, so a
                    // failed SetFeedName call is attempted again on the next OnCreate.
                    if (!re.FeedNameUploaded)
                    {
                        FeedUploadTask.Sync(FeedAction.SetFeedName, "realquickupdate.csv", licenceKey, Shop.Id, deleteSuccess =>
                        {
                            re.FeedNameUploaded = true;
                            ExceptionUtils.DoCatched(() => { SettingsConnector.SaveSettings(unicorn, "HitmeisterConnector", Shop, re); });
                        }, Log.Warning);
                    }
                    // Compares the stored hash with the current template's hash. The header is
                    // resent only when the template differs from the one last confirmed, and the
                    // new hash is saved on success.
                    if (!re.HeaderHash.Equals(dotLiquid.HeaderHash))
                    {
                        FeedUploadTask.Sync(FeedAction.SetHeader, dotLiquid.Header, licenceKey, Shop.Id, setSuccess =>
                        {
                            re.HeaderHash = dotLiquid.HeaderHash;
                            ExceptionUtils.DoCatched(() => { SettingsConnector.SaveSettings(unicorn, "HitmeisterConnector", Shop, re); });
                        }, Log.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // The keys and template are already set before this try, so a feed-sync failure
                // only logs and leaves the connector usable.
                Log.Warning(ex, Shop);
            }
        }

        /// <summary>
        /// Pages through the categories endpoint 100 at a time, fetching each category again with
        /// its mandatory and optional attributes embedded, and collects the distinct attribute
        /// names. The offset goes 0, 100, 200 and so on until a page comes back empty or without an
        /// entity.
        /// </summary>
        public List<string> GetAttributes()
        {
            var out_attributes = new List<string>();
            var offset = 0;
            while (true)
            {
                var start = DateTime.Now;

                var result = CreateRequest("categories")
                    .WithQueryParameter("limit", 100)
                    .WithQueryParameter("offset", offset).Get<List<HitmeisterKategorie>>();

                // GetOrDefault(0) treats a response without an entity the same as an empty page,
                // so a failed page request also ends the loop.
                if (result.Entity.Map(kat => kat.Count).GetOrDefault(0) == 0) break;
                
                // One extra request per category. Null attribute lists are wrapped in Option so
                // that they contribute nothing, and attributes with a null Name are dropped before
                // Distinct.
                var attributes = result.Entity.Map<List<string>>(kategorien => kategorien.Map(idKat => CreateRequest("categories/id")
                            .WithPathParameter("id", idKat.CategoryId)
                            .WithQueryParameter("embedded", "optional_attributes,mandatory_attributes")
                            .Get<HitmeisterKategorie>().Entity.Map<string>(newKat => Option<List<HitmeisterAttribut>>.Create(newKat.MandatoryAttributes).Map<HitmeisterAttribut>(o => o)
                                .Concat(Option<List<HitmeisterAttribut>>.Create(newKat.OptionalAttributes).Map<HitmeisterAttribut>(o => o))
                                .Select(attribute => attribute.Name).Where(o => o != null).ToList())))
                    .SelectMany(o => o).Distinct();

                // Union keeps names already collected and appends only the new ones, so the result
                // has no duplicates across pages.
                out_attributes = out_attributes.Union(attributes).ToList();


                // The elapsed time per page goes only into the verbose log; it does not affect
                // paging.
                var diff = DateTime.Now - start;
                Log.Verbose($"Offset: {offset} Count: {out_attributes.Count} in {diff.TotalSeconds} seconds \n\n {out_attributes.Implode(", ")} \n");
                offset = offset + 100;
            }

            return out_attributes;
        }

        /// <summary>
        /// Strips every character matched by AlphaNumericMinus. The same function is used when
        /// matching order units to articles in SetArtikelSent.
        /// </summary>
        private static string FixArtikelnummer(string artNr)
        {
            return Regex.Replace(artNr, AlphaNumericMinus, "");
        }

        /// <summary>
        /// An empty article number is replaced by the WawiId as text, so the article always carries
        /// some number after this call.
        /// </summary>
        private static void FixArtikelnummer(Artikel artikel)
        {
            artikel.ArtikelNummer = artikel.ArtikelNummer.HasContent() ? FixArtikelnummer(artikel.ArtikelNummer) : artikel.WawiId.ToString();
        }

        /// <summary>
        /// Public entry point; it allows one retry after a shipping-group error.
        /// </summary>
        public override void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            AddArtikel(artikel, onSuccess, onError, true);
        }

        /// <summary>
        /// With retry true, a shipping-related failure triggers exactly one further attempt with
        /// retry false. This overload either writes to the feed or POSTs a new unit and reports the
        /// unit id taken from the Location header.
        /// </summary>
        public void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError, bool retry)
        {
            try
            {
                // Feed path: the rendered row is sent as an AddEditFile entry keyed by WawiId. The
                // WawiId is then reported as the shop id at once, without waiting for the feed's
                // result, because both feed callbacks are empty.
                if (licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-1") || licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-2"))
                {
                    FeedUploadTask.Sync(FeedAction.AddEditFile, dotLiquid.Render(new HitmeisterUpdateArtikel(artikel, retry, rd, Shop, isBrandfree, licenceKey)), artikel.WawiId.ToString(), licenceKey, Shop.Id, successUrl => { }, error => { });
                    onSuccess(artikel.WawiId.ToString());
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception in the feed path is only logged, and control falls through to the
                // API path below.
                Log.Warning(ex, Shop);
            }
            try
            {
                #region hupps

                // Normalises ArtikelNummer on the article object itself, so callers see the
                // changed number afterwards.
                FixArtikelnummer(artikel);

                // The EAN uniqueness check applies only to articles without a real parent: no
                // parent, a parent id of zero or less, or a parent that is the article itself.
                if (artikel.Parent == null || artikel.Parent.WawiId <= 0 || artikel.Parent.WawiId == artikel.WawiId)
                {
                    if (UArtikel.EanExists(unicorn, Shop, artikel))
                    {
                        var error = ItemError.Artikel.Allgemeines.EanNotUnique;
                        onError(error.ToList());
                        return;
                    }
                }

                // When ShopInsteadOfTrigger is positive, the article must list that shop id among
                // its Shops. Otherwise it is rejected before any request is made.
                if (artikel.Shops != null && re.ShopInsteadOfTrigger > 0)
                {
                    if (artikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger) == false)
                    {
                        var itemError = ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop;
                        onError(itemError.ToList());
                        return;
                    }
                }
                
                // Requires EAN and name. On failure the errors and codes are stored through
                // UArtikel.Error, and the method returns without calling onSuccess or onError.
                var assertionErrors = artikel.Assert(new List<ArtikelBaseFields>{ArtikelBaseFields.Ean, ArtikelBaseFields.Name});

                if (assertionErrors.Count > 0)
                {
                    UArtikel.Error(unicorn, Shop, artikel, ErrorValue.Invalid, assertionErrors.Select(o => o.Message).Implode("; "), assertionErrors.Select(e => e.Code).ToList());
                    return;
                }

                var hitmeisterArtikel = new HitmeisterCreateArtikel(artikel, retry, rd, Shop);
                // Creation is a POST to the units endpoint with the HitmeisterCreateArtikel
                // payload.
                var response = CreateRequest("units").Post(hitmeisterArtikel);
                
                Log.ReleaseVerbose("Call real API to add article: {0} ({1})", artikel.Name, artikel.WawiId);
                
                // The last callback decides whether an error is absorbed: returning true keeps
                // Handle from passing the error to onError.
                Handle(response, onError, () =>
                {
                    // A successful response without a Location header is still reported as an
                    // error, because the new unit id can only be read from that header.
                    response.Location.Handle(() =>
                    {
                        onError(new ItemError("real returned no location", false).ToList());
                    }).Map(location =>
                    {
                        // The unit id is the last non-empty path segment. For a Location ending in
                        // "/units/12345/", the split gives ["units","12345"] and the result is
                        // "12345".
                        var split = location.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length != 0) return split[split.Length - 1];
                        onError(new ItemError("real returned invalid location" + response.Location.GetOrDefault(""), false).ToList());
                        return null;
                    }).Apply(location =>
                    {
                        Log.ReleaseVerbose("real API add Article successed: {0} ({1})", artikel.Name, artikel.WawiId);
                        // onSuccess receives the unit id before the article is saved to the
                        // Unicorn store.
                        onSuccess(location);
                        UArtikel.Save(unicorn, Shop, artikel, "Hitmeister.AddArtikel");}
                    );
                }, error =>
                {
                    Log.ReleaseVerbose("real API add Article failed: {0} ({1})", artikel.Name, artikel.WawiId);
                    if (error != null)
                    {
                        Log.Verbose("Code: {0}", error.Code);
                    }

                    if (error?.Message != null) Log.ReleaseVerbose("Message: {0}", error.Message);

                    // Handle already rewrites any message containing "shipping" into
                    // ShippingGroupNotFound. The retry runs synchronously with retry false, and
                    // its result tells Handle whether to report this first error as well.
                    if (retry)
                    {
                        if (error.Code == ItemError.Artikel.Allgemeines.ShippingGroupNotFound.Code || error.Message.Contains("shipping"))
                        {
                            var success = false;
                            AddArtikel(artikel, suc =>
                            {
                                success = true;
                                onSuccess(suc);
                            }, onError, false);
                            return success;
                        }
                    }

                    // Only for status 404 or 400. Messages that look like EAN lookup problems set
                    // the EAN flags and are absorbed; the "no " substring matches many messages.
                    if (error.Code == 404 || error.Code == 400)
                    {
                        if (error.Message.HasContent())
                        {
                            if (error.Message.ToLower().Contains("item with ean") || error.Message.ToLower().Contains("found") || error.Message.ToLower().Contains("body.ean") || error.Message.ToLower().Contains("invalid value") || error.Message.ToLower().Contains("item for ean") || error.Message.ToLower().Contains("no "))
                            {
                                var success = false;
                                if ((artikel is VakoArtikel) == false)
                                {
                                    // For a plain article, EanNotFound1 is cleared, and
                                    // EanNotFound2 is added with an expiry one hour ahead if it is
                                    // missing and an EAN is present.
                                    if (UArtikel.HasFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound1))
                                    {
                                        UArtikel.ClearFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound1);
                                    }
                                    if (UArtikel.HasFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound2) == false && artikel.Ean.HasContent())
                                    {
                                        UArtikel.AddFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound2, DateTime.Now.AddHours(1));
                                    }
                                    success = true;
                                }
                                // For a variant, the same flag change is made through UVariant. A
                                // VakoArtikel whose IsVako is false takes neither branch and goes
                                // on to the manufacturer check.
                                if (artikel.IsVako && artikel is VakoArtikel)
                                {
                                    if (UVariant.HasFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound1))
                                    {
                                        UVariant.ClearFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound1);
                                    }
                                    if (UVariant.HasFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound2) == false && artikel.Ean.HasContent())
                                    {
                                        UVariant.AddFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound2, DateTime.Now.AddHours(1));
                                    }
                                    success = true;
                                }

                                // Returning true absorbs the error, so neither onSuccess nor
                                // onError runs for this article.
                                if (success)
                                {
                                    return true;
                                }
                                if (artikel.Hersteller == null || artikel.Hersteller.Name.HasContent() == false)
                                {
                                    onError(ItemError.Artikel.Allgemeines.ArticleHasNoManufacturer.ToList());
                                    return false;
                                }
                            }
                        }

                        // Other 400/404 errors are reported only when the manufacturer name is
                        // missing. With a manufacturer the error is absorbed and no callback runs.
                        if (artikel.Hersteller == null || artikel.Hersteller.Name.HasContent() == false)
                        {
                            onError(ItemError.Artikel.Allgemeines.ArticleHasNoManufacturer.ToList());
                            return false;
                        }

#pragma warning disable 162
                        return true;
#pragma warning restore 162
                    }

                    // Any other status code is passed to onError by Handle.
                    return false;
                });
                #endregion
            }
            catch (Exception e)
            {
                // Exceptions get the same handling as error responses: one retry if the message
                // mentions shipping, then the EAN flag logic, then the manufacturer check.
                if (retry && e.Message.Contains("shipping"))
                {
                    AddArtikel(artikel, onSuccess, onError, false);
                    return;
                }
                if (e.Message.HasContent())
                {
                    if (e.Message.ToLower().Contains("item with ean") || e.Message.ToLower().Contains("found") || e.Message.ToLower().Contains("body.ean") || e.Message.ToLower().Contains("invalid value") || e.Message.ToLower().Contains("item for ean") || e.Message.ToLower().Contains("no "))
                    {
                        var success = false;
                        if ((artikel is VakoArtikel) == false)
                        {
                            if (UArtikel.HasFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound1))
                            {
                                UArtikel.ClearFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound1);
                            }
                            if (UArtikel.HasFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound2) == false && artikel.Ean.HasContent())
                            {
                                UArtikel.AddFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound2, DateTime.Now.AddHours(1));
                            }
                            success = true;
                        }
                        if (artikel.IsVako && artikel is VakoArtikel)
                        {
                            if (UVariant.HasFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound1))
                            {
                                UVariant.ClearFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound1);
                            }
                            if (UVariant.HasFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound2) == false && artikel.Ean.HasContent())
                            {
                                UVariant.AddFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound2, DateTime.Now.AddHours(1));
                            }
                            success = true;
                        }

                        if (success)
                        {
                            return;
                        }

                        if (artikel.Hersteller == null || artikel.Hersteller.Name.HasContent() == false)
                        {
                            onError(ItemError.Artikel.Allgemeines.ArticleHasNoManufacturer.ToList());
                            return;
                        }

                    }
                }
                // A missing manufacturer is reported in place of the exception itself.
                if (artikel.Hersteller == null || artikel.Hersteller.Name.HasContent() == false)
                {
                    onError(ItemError.Artikel.Allgemeines.ArticleHasNoManufacturer.ToList());
                    return;
                }
                onError(new ItemError(e).ToList());
            }
        }

        /// <summary>
        /// Older update path that POSTs a full unit payload instead of deleting and re-adding the
        /// listing; it allows one shipping retry.
        /// </summary>
        public void SetArtikelOld(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetArtikelOld(artikel, onSuccess, onError, true);
        }

        public void SetArtikelOld(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError, bool retry)
        {
           
            // A ShopId carrying Artikel.RawPrefix is not a real unit id, so the article counts as
            // not listed.
            if (artikel.ShopId.HasContent() && artikel.ShopId.Contains(Artikel.RawPrefix))
            {
                var error = ItemError.Artikel.Allgemeines.ArticleNotFound;
                onError(error.ToList());
                return;
            }

            try
            {
                // When the article is not in the Unicorn store, a 12-digit EAN gets a leading zero
                // to make 13 digits, and the article is saved before the update.
                if (UArtikel.Load(unicorn, Shop, artikel) == false)
                {
                    if (artikel.Ean.HasContent())
                    {
                        artikel.Ean = artikel.Ean.Length == 12 ? "0" + artikel.Ean : artikel.Ean;
                    }

                    UArtikel.Save(unicorn, Shop, artikel, "Hitmeister.SetArtikelOld()");
                }

                // Only the name is required here. An article without a name is removed from the
                // marketplace instead of being updated.
                var assertionErrors = artikel.Assert(new List<ArtikelBaseFields>{ArtikelBaseFields.Name});

                if (assertionErrors != null && assertionErrors.Count > 0)
                {
                    DeleteArtikel(artikel, deleted =>
                    {
                        // ShopInsteadOfTrigger of zero or more deletes the local record; a
                        // negative value keeps it and records a successful delete action.
                        if (re.ShopInsteadOfTrigger >= 0)
                            UArtikel.Delete(unicorn, Shop, artikel);
                        else
                            UArtikel.Success(unicorn, Shop, artikel, string.Empty, ActionValue.Del, true, "Hitmeister.SetArtikelOld().DeleteeArtikel().Success()");
                    }, errors =>
                    {
                        // A listing that is not found, or a shop id that is invalid, counts as
                        // already deleted, so the local record is handled the same way as after a
                        // real delete.
                        if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ArticleNotFound.Code) || errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ShopIdIsInvalid.Code))
                        {
                            if (re.ShopInsteadOfTrigger >= 0)
                                UArtikel.Delete(unicorn, Shop, artikel);
                            else
                                UArtikel.Success(unicorn, Shop, artikel, string.Empty, ActionValue.Del, true, "Hitmeister.SetArtikelOld().DeleteeArtikel().Error()");
                        }
                        else
                        {
                            // Any other delete failure is stored as a marketplace error carrying
                            // every returned code.
                            Log.Warning("{0} Could not delete {1}: {2}", Shop, "real", artikel, errors.AsString());
                            var error = errors.AsString();
                            var errorCodes = new List<long>();
                            foreach (var e in errors)
                            {
                                errorCodes.Add(e.Code);
                            }
                            UArtikel.Error(unicorn, Shop, artikel, ErrorValue.MarketplaceError, error, errorCodes);
                        }
                    });
                }
                else
                {
                    var hitmeisterArtikel = new HitmeisterUpdateArtikel(artikel, retry, rd, Shop, isBrandfree, licenceKey);
                    // The update is a POST to the same units endpoint that creation uses, carrying
                    // the HitmeisterUpdateArtikel payload.
                    var response = CreateRequest("units").Post(hitmeisterArtikel);
                    Handle(response, onError, () =>
                    {
                        onSuccess(null);
                    }, error =>
                    {
                        // One retry with retry false for shipping errors; its outcome decides
                        // whether this error is absorbed.
                        if (retry)
                        {
                            if (error.Code == ItemError.Artikel.Allgemeines.ShippingGroupNotFound.Code || error.Message.Contains("shipping"))
                            {
                                var success = false;
                                SetArtikelOld(artikel, suc =>
                                {
                                    success = true;
                                    onSuccess(suc);
                                }, onError, false);
                                return success;
                            }
                        }

                        // Any other failure is reported as a generic error with code -1, not as
                        // the marketplace's own error.
                        onError(new ItemError(-1, "real removed listed item", false).ToList());
                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                onError(new ItemError(ex).ToList());
            }

        }

        /// <summary>
        /// Deletes by unit id. On a 404 it searches the seller's units by EAN and deletes each one
        /// found. The reasons gathered in list are used only when a 404 meets an article without an
        /// EAN.
        /// </summary>
        public void DeleteArtikelOld(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            try
            {
                var list = new List<string>();
                if (UArtikel.Load(unicorn, Shop, artikel))
                {
                    if (artikel.Ean.HasContent() == false)
                    {
                        list.Add("no ean after mapping");
                    }
                }
                else
                {
                    list.Add("could not load");
                }

                // A raw-prefixed ShopId is rejected before any delete request is built.
                if (artikel.ShopId.HasContent() && artikel.ShopId.Contains(Artikel.RawPrefix))
                {
                    var error = ItemError.Artikel.Allgemeines.ShopIdIsInvalid;
                    onError(error.ToList());
                    return;
                }

                var response = CreateRequest("units/id").WithPathParameter("id", artikel.ShopId).Delete();
                
                // A 404 for the stored unit id starts the EAN fallback; the 12-digit padding
                // matches what the other EAN searches do.
                if (response.StatusCode == 404)
                {
                    list.Add($"unit_id {artikel.ShopId} not found");
                    if (artikel.Ean.HasContent())
                    {
                        artikel.Ean = artikel.Ean.Length == 12 ? "0" + artikel.Ean : artikel.Ean;
                        var eanResponse = CreateRequest("units/seller").WithQueryParameter("ean", artikel.Ean).Get<List<HitmeisterUpdateArtikel>>();

                        eanResponse.Entity.Handle(() =>
                        {
                            Log.Warning("Could not search for unit with ean {0}: {1} {2} {3}", Shop, artikel.Ean, eanResponse.StatusCode, eanResponse.StatusMessage, eanResponse.Body.TryMap(Unwrap));
                        }).Apply(hitmeisterArtikelList =>
                        {
                            foreach (var hitmeisterArtikel in hitmeisterArtikelList)
                            {
                                var eanDeleteResponse = CreateRequest("units/id").WithPathParameter("id", hitmeisterArtikel.UnitId).Delete();

                                // onSuccess runs once for each unit deleted. A failed delete runs
                                // Handle a second time on the same response, which passes its
                                // error to onError.
                                Handle(eanDeleteResponse, ignore =>
                                {
                                    Handle(eanDeleteResponse, onError);
                                }, () =>
                                {
                                    onSuccess(null);
                                });
                            }
                            // An EAN search with no matches counts as success, since nothing is
                            // left to delete.
                            if(hitmeisterArtikelList.Count == 0)
                            {
                                onSuccess(null);
                            }
                        });
                    }
                    else
                    {
                        onError(new ItemError(list.Implode("; "), false).ToList());
                    }
                }
                else
                {
                    // Statuses other than 404 only report errors through onError; a 2xx status
                    // here calls no callback.
                    Handle(response, onError);
                }
            }
            catch (Exception ex)
            {
                onError(new ItemError(ex).ToList());
            }

        }

        /// <summary>
        /// Finds the seller's units for the article's EAN and returns one deep copy of the article
        /// per unit, with ShopId set to that unit's id. For the two feed licence keys it returns an
        /// empty list, and any failure yields whatever was collected so far.
        /// </summary>
        private List<Artikel> GetArtikelList(Artikel artikel, Condition? condition)
        {
            try
            {
                if (licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-1") || licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-2"))
                {
                    return new List<Artikel>();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            var result = new List<Artikel>();

            try
            {
                if (artikel.Ean.HasContent())
                {
                    try
                    {
                        // The EAN padding is written to the caller's article, not to a copy.
                        artikel.Ean = artikel.Ean.Length == 12 ? "0" + artikel.Ean : artikel.Ean;
                        var eanResponse = CreateRequest("units/seller").WithQueryParameter("ean", artikel.Ean).Get<List<HitmeisterUpdateArtikel>>();

                        eanResponse.Entity.Handle(() =>
                        {
                            Log.Warning("Could not search for unit with ean {0}: {1} {2} {3}", Shop, artikel.Ean, eanResponse.StatusCode, eanResponse.StatusMessage, eanResponse.Body.TryMap(Unwrap));
                        }).Apply(hitmeisterArtikelList =>
                        {
                            foreach (var hitmeisterArtikel in hitmeisterArtikelList)
                            {
                                try
                                {
                                    // A deep copy per unit, so the caller's article keeps its own
                                    // ShopId and condition.
                                    var copy = artikel.DeepCopy();
                                    copy.ShopId = hitmeisterArtikel.UnitId;
                                    try
                                    {
                                        if (hitmeisterArtikel.Condition.HasContent())
                                        {
                                            // An unrecognised condition string becomes
                                            // Condition.Unknown. With a requested condition, units
                                            // whose condition differs are dropped; units without a
                                            // condition string are always kept.
                                            copy.ManualCondition = copy.GetConditionFromString(hitmeisterArtikel.Condition) ?? Condition.Unknown;
                                            if (condition != null && !condition.Equals(copy.ManualCondition))
                                            {
                                                copy = null;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex, Shop);
                                    }
                                    if (copy != null)
                                    {
                                        result.Add(copy);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex, Shop);
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }
            
            return result;
        }

        /// <summary>
        /// Returns the first unit matching the article's EAN and condition, or null when none is
        /// found or the lookup throws.
        /// </summary>
        public override Artikel GetArtikel(Artikel artikel)
        {
            try
            {
                var articleList = GetArtikelList(artikel, artikel.Condition);

                if (articleList != null && articleList.Count > 0)
                {
                    return articleList[0];
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }
            return null;
        }

        public override void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetArtikel(artikel, onSuccess, onError, true, false);
        }

        /// <summary>
        /// Replaces a listing by deleting it and adding it again. If the delete fails, it falls
        /// back to a PATCH of the stored unit. onlyCheck true skips the EAN flag updates, and retry
        /// allows one extra attempt after a shipping error.
        /// </summary>
        public void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError, bool retry, bool onlyCheck = false)
        {
            try
            {
                // Feed path: same AddEditFile entry as in AddArtikel, reported as success at once
                // with a null id.
                if (licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-1") || licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-2"))
                {
                    FeedUploadTask.Sync(FeedAction.AddEditFile, dotLiquid.Render(new HitmeisterUpdateArtikel(artikel, retry, rd, Shop, isBrandfree, licenceKey)), artikel.WawiId.ToString(), licenceKey, Shop.Id, successUrl => { }, error => { });
                    onSuccess(null);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            if (artikel.Shops != null && re.ShopInsteadOfTrigger > 0)
            {
                // Same shop-assignment rule as in AddArtikel: with a positive
                // ShopInsteadOfTrigger, the article must list that shop.
                if (artikel.Shops.All(artikelshop => artikelshop.WawiId != re.ShopInsteadOfTrigger))
                {
                    var error = ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop;
                    onError(error.ToList());
                    return;
                }
            }


            if (artikel.ShopId.HasContent() && artikel.ShopId.Contains(Artikel.RawPrefix))
            {
                var error = ItemError.Artikel.Allgemeines.ArticleNotFound;
                onError(error.ToList());
                return;
            }

            // The EAN flags are refreshed before every real update. The NoCsvUpdate setting
            // suppresses only the adding of EanNotFound2, not the clearing of EanNotFound1.
            if (onlyCheck == false)
            {
                if ((artikel is VakoArtikel) == false)
                {
                    if (UArtikel.HasFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound1))
                    {
                        UArtikel.ClearFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound1);
                    }
                    if (UArtikel.HasFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound2) == false && artikel.Ean.HasContent() && hitmeisterSettings.NoCsvUpdate == false)
                    {
                        UArtikel.AddFlag(unicorn, Shop, artikel, ArtikelFlag.EanNotFound2, DateTime.Now.AddHours(1));
                    }
                }
                else
                {
                    if (UVariant.HasFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound1))
                    {
                        UVariant.ClearFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound1);
                    }
                    if (UVariant.HasFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound2) == false && artikel.Ean.HasContent() && hitmeisterSettings.NoCsvUpdate == false)
                    {
                        UVariant.AddFlag(unicorn, Shop, (artikel as VakoArtikel), UVariant.Flag.EanNotFound2, DateTime.Now.AddHours(1));
                    }
                }
            }

            Log.Error("Artikel {0} wird aus SetArtikel() heraus gelöscht, um wieder neu hochgeladen zu werden", artikel);
            // On a successful delete, the article is added again, and the new unit id from
            // AddArtikel becomes its ShopId before the Unicorn record is marked as added.
            DeleteArtikel(artikel, delSuccess =>
            {
                AddArtikel(artikel, addSuccess =>
                {
                    Log.Error("Artikel {0} wird aus SetArtikel() heraus neu hochgeladen.", artikel);
                    artikel.ShopId = addSuccess;
                    UArtikel.Success(unicorn, Shop, artikel, artikel.CalculateUnicornHash(), ActionValue.Add, true);
                    onSuccess(null);
                    UArtikel.Success(unicorn, Shop, artikel, artikel.CalculateUnicornHash(), ActionValue.Add, true);
                    Log.Error("Artikel {0} wurde aus SetArtikel() heraus neu hochgeladen");
                }, addError =>
                {
                    // If adding fails after the delete, the listing is gone, so ShopId is cleared,
                    // the local record deleted and ArticleNotFound reported.
                    Log.Error("Artikel {0} hat beim neuen Hochladen aus SetArtikel() heraus einen Fehler verursacht.");
                    artikel.ShopId = null;
                    UArtikel.Delete(unicorn, Shop, artikel);
                    onError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                });
            }, delError =>
            {
                // Fallback when the delete fails: PATCH the existing unit through Try. Try's 404
                // path looks the unit up by EAN and repeats the PATCH.
                Try(artikel, onSuccess, error =>
                {
                    if (retry)
                    {
                        // One retry of the whole SetArtikel with retry false when any error is a
                        // shipping error.
                        if (error.Any(e => e.Code == ItemError.Artikel.Allgemeines.ShippingGroupNotFound.Code || e.Message.Contains("shipping")))
                        {
                            SetArtikel(artikel, onSuccess, onError, false);
                            return;
                        }
                    }
                    onError(error);
                }, art => CreateRequest("units/id").WithPathParameter("id", art.ShopId).Patch(new HitmeisterUpdateArtikel(artikel, retry, rd, Shop, isBrandfree, licenceKey)));
            });
        }

        public override void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            SetArtikelQuick(artikel, onSuccess, onError, true);
        }

        /// <summary>
        /// The retry argument is not passed on; this overload calls SetArtikel with its defaults
        /// (retry true, onlyCheck false).
        /// </summary>
        public void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError, bool retry)
        {
            SetArtikel(artikel, onSuccess, onError);
        }

        /// <summary>
        /// Removes the listing by unit id. When that fails, it deletes every unit found by EAN with
        /// a matching condition. The feed path instead queues a DeleteFile keyed by WawiId and
        /// reports success at once.
        /// </summary>
        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Error("Artikel {0} wird gelöscht.", artikel);
            try
            {
                if (licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-1") || licenceKey.Equals("LICENCE-KEY-PLACEHOLDER-2"))
                {
                    FeedUploadTask.Sync(FeedAction.DeleteFile, artikel.WawiId.ToString(), licenceKey, Shop.Id, successUrl => { }, error => { });

                    onSuccess(null);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            // A raw-prefixed ShopId cannot be sent to the API and is reported as invalid.
            if (artikel.ShopId.HasContent() && artikel.ShopId.Contains(Artikel.RawPrefix))
            {
                var error = ItemError.Artikel.Allgemeines.ShopIdIsInvalid;
                onError(error.ToList());
                return;
            }

            // onErrorForRetry true turns off Try's "not found" shortcut, so a failed delete
            // reaches this callback and starts the EAN-based fallback.
            Try(artikel, onSuccess, error =>
            {
                var articleList = GetArtikelList(artikel, artikel.Condition);
                if (articleList != null && articleList.Count > 0)
                {
                    foreach (var artikelDelete in articleList)
                    {

                        try
                        {
                            // artikel now points at the copy, so the callback below and any later
                            // use of artikel inside this closure see the copy's ShopId.
                            artikel = artikelDelete;
                            if (artikel.ShopId.HasContent() && artikel.ShopId.Contains(Artikel.RawPrefix))
                            {
                                var subError = ItemError.Artikel.Allgemeines.ShopIdIsInvalid;
                                onError(subError.ToList());
                                continue;
                            }

                            // Each copy is deleted through Try with onErrorForRetry false, so a
                            // "not found" answer for that unit counts as success.
                            Try(artikel, onSuccess, onError, art => CreateRequest("units/id").WithPathParameter("id", art.ShopId).Delete(), "delete");
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                        }
                    }
                }
                else
                {
                    onError(error);
                }

            }, art => CreateRequest("units/id").WithPathParameter("id", art.ShopId).Delete(), "delete", true);
        }

        /// <summary>
        /// Runs action on the article, with onSuccess(null) on 2xx. Otherwise it lets the error
        /// callback absorb the error, if it can, before Handle reports it. method "delete" together
        /// with onErrorForRetry false treats a "not found" message as success. A 404 triggers one
        /// lookup of the unit by EAN and a second run of action.
        /// </summary>
        private void Try(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError, Func<Artikel, ApiRequest.ApiResponse> action, string method = "unknown", bool onErrorForRetry = false)
        {
            try
            {
                Handle(action(artikel), onError, () =>
                {
                    onSuccess(null);
                }, error =>
                {
                    //externe loeschung ignorieren
                    var handled = false;
                    if (!onErrorForRetry)
                    {
                        if (action.Equals("delete") || method.Equals("delete"))
                        {
                            if (error.Message.HasContent() && error.Message.Contains("not found"))
                            {
                                onSuccess(null);
                                return true;
                            }
                        }
                    }

                    if (error.Code == 404)
                    {
                        // When the article has no EAN, it is read from the wawi before the lookup;
                        // if that gives nothing, the 404 is not recovered.
                        if (artikel.Ean.HasContent() == false)
                            TArtikel.GetEan(wawi, Shop, artikel, re).Apply(ean => artikel.Ean = ean);

                        if (artikel.Ean.HasContent())
                        {
                            artikel.Ean = artikel.Ean.Length == 12 ? "0" + artikel.Ean : artikel.Ean;
                            FindByEan(artikel).Apply(hitmeisterArtikel =>
                            {
                                artikel.ShopId = hitmeisterArtikel.UnitId;
                                // The second run uses the Handle overload with an empty error
                                // action. Its failure therefore only leaves handled false, and the
                                // outer Handle reports the first error.
                                if (Handle(action(artikel)))
                                {
                                    onSuccess(artikel.ShopId);
                                    handled = true;
                                }
                            });
                        }
                    }

                    return handled;
                });
            }
            catch (Exception ex)
            {
                onError(new ItemError(ex).ToList());
            }
        }

        /// <summary>
        /// Searches the seller's units by EAN and returns the first match, or none when the list is
        /// empty or the request gave no entity. Duplicates are only logged.
        /// </summary>
        private Option<HitmeisterCreateArtikel> FindByEan(Artikel artikel)
        {
            return CreateRequest("units/seller").WithQueryParameter("ean", artikel.Ean).Get<List<HitmeisterCreateArtikel>>()
                .Entity.Apply(WarnIfMultiple)
                .Map(list => list.FirstOption());
        }

        private static void WarnIfMultiple(List<HitmeisterCreateArtikel> list)
        {
            if (list.Count > 1)
            {
                Log.Error("Multiple items with ean {0} on real ({1})",
                    list.FirstOption().Map(item => item.Ean), JsonConvert.SerializeObject(list));
            }
        }

        /// <summary>
        /// Fetches one page of up to 100 orders created within the last BestellungZeitraum days,
        /// capped at 30, then fetches each order again with its addresses, buyer and units
        /// embedded. Example: BestellungZeitraum 45 and offset 2 query from 30 days back at offset
        /// 200. Failed requests are skipped silently, so a page can return fewer orders than it
        /// listed.
        /// </summary>
        private List<Bestellung> GetBestellungen(int offset)
        {
            var bestellzeitraum = Math.Min(re.BestellungZeitraum, 30);

            var bestellungen = new List<Bestellung>();

            try
            {
                var pagesize = 100;
                var url = CreateRequest("orders/seller")
                    .WithQueryParameter("limit", pagesize)
                    .WithQueryParameter("offset", offset * pagesize)
                    .WithQueryParameter("ts_created:from", DateTime.Now.AddDays(-bestellzeitraum).ToString("yyyy-MM-dd HH:mm:ss"));
                var queryResponse = url.Get<List<HitmeisterBestellungQuery>>();
                // This local copy of the settings hides the field of the same name and is rebuilt
                // from re for every page.
                var hitmeisterSettings = re.To<HitmeisterShopSettings>();
                Handle(queryResponse, error => { }, orders =>
                {
                    try
                    {
                        foreach (var orderQuery in orders)
                        {
                            var getOrderResponse = CreateRequest("orders/id").WithPathParameter("id", orderQuery.OrderId).WithQueryParameter("embedded", "billing_address,buyer,seller_units,shipping_address").Get<HitmeisterBestellung>();
                            Handle(getOrderResponse, error => { }, order =>
                                {
                                    bestellungen.Add(order.ToBestellung(unicorn, Shop, re, hitmeisterSettings));
                                });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Could not get order", Shop);
                        Log.Warning(ex, Shop);
                    }

                });

            }
            catch (Exception ex)
            {
                Log.Warning("Could not get order summary", Shop);
                Log.Warning(ex, Shop);
            }
            return bestellungen;
        }

        /// <summary>
        /// Reads up to 30 shipping groups and returns their names, leaving out empty names and any
        /// group whose trimmed, lower-cased name is "auto_freeshipping". Errors leave the list
        /// empty or partial.
        /// </summary>
        private List<string> GetVersandklassen()
        {
            var versandklassen = new List<string>();
            try
            {
                Handle(CreateRequest("shipping-groups/seller").WithQueryParameter("limit", 30).Get<List<HitmeisterVersandklassen>>(), error => { }, shippingClasses =>
                {
                    try
                    {
                        foreach (var shippingClass in shippingClasses)
                        {
                            if (shippingClass != null)
                            {
                                if (shippingClass.Name.HasContent())
                                {
                                    if (shippingClass.Name.ToLower().Trim().Equals("auto_freeshipping") == false)
                                    {
                                        versandklassen.Add(shippingClass.Name);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Could not get shipping class", Shop);
                        Log.Warning(ex, Shop);
                    }

                });

            }
            catch (Exception ex)
            {
                Log.Warning("Could not get shipping classes", Shop);
                Log.Warning(ex, Shop);
            }
            return versandklassen;
        }

        public override List<Bestellung> Bestellungen
        {
            get
            {
                var bestellungen = new List<Bestellung>();
                List<Bestellung> newOrders;
                var offset = 0;
                // Pages are requested with offsets 0, 1, 2 and so on until a page comes back
                // empty. A page whose request fails also returns empty and ends the loop.
                while ((newOrders = GetBestellungen(offset)).Count > 0)
                {
                    bestellungen.AddRange(newOrders);
                    offset++;
                }
                return bestellungen;
            }
        }

        /// <summary>
        /// Loads the order's units grouped by offer id. For each delivery note, it sends one unit
        /// per article with the note's tracking data. After the last note, it sends whatever units
        /// remain. The shared dictionary shrinks as units are sent, so no unit is sent twice.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo bestellVersandInfo, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            try
            {
                GetOrderUnits(bestellVersandInfo, onError, orderUnits =>
                {
                    try
                    {
                        foreach (var pair in orderUnits)
                        {
                            ExceptionUtils.DoCatched(() => { Log.ReleaseVerbose($"Found: {pair.Key}: {pair.Value.Implode()}"); });
                        }

                        try
                        {
                            foreach (var lieferscheinVersandInfo in bestellVersandInfo.LieferscheinVersandInfos)
                            {

                                // A note without VersandInfos is skipped entirely, including the
                                // completion call for the last note.
                                if (lieferscheinVersandInfo.VersandInfos.Count == 0)
                                    continue;

                                var success = true;

                                foreach (var artikel in lieferscheinVersandInfo.Artikel)
                                    try
                                    {
                                        UArtikel.Load(unicorn, Shop, artikel);

                                        var versandInfo = lieferscheinVersandInfo.GetSomeVersandInfo(lieferscheinVersandInfo);
                                        // Spaces are removed from the tracking number on the
                                        // VersandInfo object itself before it is sent.
                                        versandInfo.TrackingNummer = versandInfo.TrackingNummer.Replace(" ", string.Empty);

                                        // A KeyNotFoundException from SetArtikelSent (no unit for
                                        // this article) is caught by the catch just below and
                                        // marks the note as failed.
                                        SetArtikelSent(error =>
                                        {
                                            success = false;
                                        }, artikel, versandInfo, orderUnits);
                                    }
                                    catch (Exception ex)
                                    {
                                        success = false;
                                        TryUtils.DoCatched(() => { Log.ReleaseVerbose(ex.ToString()); });
                                    }

                                // After the last note's per-article sends, every unit still left in
                                // any group is sent with that note's tracking data.
                                if (lieferscheinVersandInfo == bestellVersandInfo.LieferscheinVersandInfos.Last())
                                    SetVersendetComplete(bestellVersandInfo, orderUnits, onSuccess, onError, lieferscheinVersandInfo);

                                // Only when every article of the note was sent are the note's
                                // VersandInfos reported as successful.
                                if (success)
                                {
                                    foreach (var versandInfo in lieferscheinVersandInfo.VersandInfos)
                                    {
                                        onSuccess(versandInfo);
                                    }
                                }
                            }

                            // Last pass without a note: units still left are sent with an empty
                            // body. It returns at once if every group is already empty.
                            SetVersendetComplete(bestellVersandInfo, orderUnits, onSuccess, onError);
                        }
                        catch (Exception ex)
                        {
                            TryUtils.DoCatched(() => { Log.ReleaseVerbose(ex.ToString()); });
                            SetVersendetComplete(bestellVersandInfo, orderUnits, onSuccess, onError);
                        }
                    }
                    catch (KeyNotFoundException ex)
                    {
                        TryUtils.DoCatched(() => { Log.ReleaseVerbose(ex.ToString()); });
                        SetVersendetComplete(bestellVersandInfo, orderUnits, onSuccess, onError);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }

                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not process order for SetVersendet", Shop);
                Log.Warning(ex, Shop);
            }
        }

        /// <summary>
        /// Sends every unit still left in orderUnits. If a delivery note with a tracking number is
        /// given, its carrier and number are included; otherwise the body is an empty JSON object.
        /// On full success it reports every VersandInfo of every note, so combined with
        /// SetVersendet a VersandInfo can be reported more than once.
        /// </summary>
        private void SetVersendetComplete(BestellVersandInfo bestellVersandInfo, Dictionary<string, List<SellerUnit>> orderUnits, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError, LieferscheinVersandInfo lieferscheinVersandInfo = null)
        {
            try
            {
                // Nothing left to send: returns without calling either callback.
                if (orderUnits.Values.All(units => units.Count == 0)) return;
                var success = true;
                // An empty anonymous object serialises to {}, so the send request carries no
                // tracking data.
                var packageInfo = new object();
                try
                {
                    if (lieferscheinVersandInfo != null)
                    {
                        var info = lieferscheinVersandInfo.GetSomeVersandInfo(lieferscheinVersandInfo);
                        if (info != null)
                        {
                            info.TrackingNummer = info.TrackingNummer.Replace(" ", string.Empty);

                            if (info.TrackingNummer.HasContent())
                                packageInfo = new
                                {
                                    shipping_group = MapVersandDienstleister(info.TryMapVersandDienstleister()),
                                    tracking_number = info.TrackingNummer
                                };
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }

                var errors = new List<ItemError>();
                // Units already removed by SetArtikelSent or an earlier pass are not sent again.
                foreach (var pair in orderUnits)
                {
                    Log.ReleaseVerbose($"Found: {pair.Key}: {pair.Value.Implode()}");

                    // The loop walks a copy made by ToList, because a successful send removes the
                    // unit from pair.Value while the loop is running.
                    foreach (var unit in pair.Value.ToList())
                    {
                        try
                        {
                            Handle(CreateRequest("order-units/id/send").WithPathParameter("id", unit.OrderUnitId).Patch(packageInfo), error =>
                            {
                                success = false;
                                errors.AddRange(error);
                            }, () => pair.Value.Remove(unit));
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                        }
                    }
                }

                // A single failed unit makes the call report all collected errors, and none of the
                // VersandInfos.
                if (success)
                {
                    foreach (var lieferscheinInfo in bestellVersandInfo.LieferscheinVersandInfos)
                    {
                        var versandInfos = lieferscheinInfo.VersandInfos;
                        foreach (var versandInfo in versandInfos)
                        {
                            onSuccess(versandInfo);
                        }
                    }
                }
                else
                {
                    onError(errors);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Could not process order for SetVersendet", Shop);
                Log.Warning(ex, Shop);
            }
        }

        /// <summary>
        /// Finds the order units for an article by trying keys in order: the raw article number,
        /// the FixArtikelnummer form, the form with all non-alphanumerics stripped, then the
        /// WawiId. If none match, it repeats the chain against keys stripped the same way. Example:
        /// article "AB-12_3" and key "AB-12.3" miss as "AB-12_3" and "AB-123", and miss again as
        /// "AB123" and the WawiId against the raw keys; the stripped key "AB123" then matches the
        /// stripped article number.
        /// </summary>
        private void SetArtikelSent(Action<List<ItemError>> onError, Artikel artikel, VersandInfo versandInfo, Dictionary<string, List<SellerUnit>> orderUnits)
        {
            try
            {
                var artNr = artikel.ArtikelNummer;
                var orderOptions = orderUnits.GetOption(artNr);
                Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                if (orderOptions is None<List<SellerUnit>>)
                {
                    artNr = FixArtikelnummer(artNr);
                    orderOptions = orderUnits.GetOption(artNr);
                    Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                }
                if (orderOptions is None<List<SellerUnit>>)
                {
                    // Unlike AlphaNumericMinus, this pattern also removes hyphens, so "AB-123"
                    // becomes "AB123".
                    artNr = Regex.Replace(artNr, "[^a-zA-Z0-9\\s]", "");
                    orderOptions = orderUnits.GetOption(artNr);
                    Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                }
                if (orderOptions is None<List<SellerUnit>>)
                {
                    artNr = artikel.WawiId.ToString();
                    orderOptions = orderUnits.GetOption(artNr);
                    Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                }
                if (orderOptions is None<List<SellerUnit>>)
                {
                    var fixRegex = new Dictionary<string, List<SellerUnit>>();
                    foreach (var orderUnit in orderUnits)
                    {
                        try
                        {
                            var key = orderUnit.Key;
                            key = Regex.Replace(key, "[^a-zA-Z0-9\\s]", "");
                            // When two keys strip to the same text, the first group keeps the key
                            // and the others cannot be reached by this lookup.
                            if (fixRegex.ContainsKey(key) == false)
                            {
                                fixRegex.Add(key, orderUnit.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.ReleaseVerbose(ex);
                        }
                    }

                    // The second chain starts again from the article's own number, not from the
                    // WawiId left over from the first chain.
                    artNr = artikel.ArtikelNummer;
                    orderOptions = fixRegex.GetOption(artNr);
                    Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                    if (orderOptions is None<List<SellerUnit>>)
                    {
                        artNr = FixArtikelnummer(artNr);
                        orderOptions = fixRegex.GetOption(artNr);
                        Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                    }
                    if (orderOptions is None<List<SellerUnit>>)
                    {
                        artNr = Regex.Replace(artNr, "[^a-zA-Z0-9\\s]", "");
                        orderOptions = fixRegex.GetOption(artNr);
                        Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                    }
                    if (orderOptions is None<List<SellerUnit>>)
                    {
                        artNr = artikel.WawiId.ToString();
                        orderOptions = fixRegex.GetOption(artNr);
                        Log.ReleaseVerbose($"orderUnits.GetOption({artNr}) => {orderOptions.Map(list => list.Implode())}");
                    }
                }


                // No group found, or a group already emptied by earlier sends, raises
                // KeyNotFoundException. It is rethrown below while other exceptions go to onError.
                if (orderOptions is None<List<SellerUnit>> || orderOptions.Get().Count == 0)
                {
                    Log.Warning("Doesnt found any orderOptions!", Shop);
                    throw new KeyNotFoundException();
                }

                // Only the first unit of the group is sent. A successful send removes it, so the
                // next article with the same key takes the next unit.
                orderOptions.Map(units => units.FirstOption().Apply(unit =>
                {
                    Log.ReleaseVerbose("unit => {0}", unit);
                    var packageInfo = new object();
                    // Without a tracking number the body is an empty object, and the unit is sent
                    // without a carrier or tracking number.
                    if (versandInfo != null && versandInfo.TrackingNummer.HasContent())
                        packageInfo = new
                        {
                            shipping_group = MapVersandDienstleister(versandInfo.TryMapVersandDienstleister()),
                            tracking_number = versandInfo.TrackingNummer
                        };

                    Log.ReleaseVerbose(JsonConvert.SerializeObject(packageInfo));

                    Handle(CreateRequest("order-units/id/send").WithPathParameter("id", unit.OrderUnitId).Patch(packageInfo), onError, () => units.Remove(unit));
                }));
            }
            catch (KeyNotFoundException)
            {
                throw;
            }

            catch (Exception ex)
            {
                onError(new ItemError(-1, ex.Message, false).ToList());
            }
        }

        /// <summary>
        /// Fetches the order with its seller units embedded and passes a dictionary of those units
        /// grouped by offer id to onSuccess. If the request threw, onError receives "Response was
        /// empty" instead.
        /// </summary>
        private void GetOrderUnits(BestellVersandInfo bestellVersandInfo, Action<List<ItemError>> onError, Action<Dictionary<string, List<SellerUnit>>> onSuccess)
        {
            if (bestellVersandInfo.Bestellung == null)
                Log.Warning($"Bestellung is null", Shop);

            if (bestellVersandInfo.Bestellung.ShopId == null)
                Log.Warning($"ShopId is null", Shop);

            ApiRequest.ApiResponse<HitmeisterBestellung> getOrderResponse = null;

            try
            {
                getOrderResponse = CreateRequest("orders/id").WithPathParameter("id", bestellVersandInfo.Bestellung.ShopId).WithQueryParameter("embedded", "seller_units").WithLogger(body => Log.ReleaseVerbose("Hitmeister.GetOrder():\n{0}", body)).Get<HitmeisterBestellung>();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            try
            {
                if (getOrderResponse != null)
                    Handle(getOrderResponse, onError, order =>
                    {
                        // Units with a null OfferId are grouped under the key "null". Example:
                        // units with offer ids A, A, B give {"A": [u1, u2], "B": [u3]}.
                        var orderUnits = order.SellerUnits.GroupBy(unit => unit.OfferId).Select(g => new { Key = g.Key ?? "null", Values = g.ToList() }).Where(g => g.Values.Count > 0).ToDictionary(obj => obj.Key, obj => obj.Values);

                        onSuccess(orderUnits);
                    });
                else
                    onError(new ItemError("Response was empty", true).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }
        }

        /// <summary>
        /// Maps the carrier enum to the shipping_group name sent with a tracking number. Example:
        /// Dhl gives "DHL", Fedex gives "Fedex", OPDieFrachtexperten gives the lower-cased enum
        /// name, and any carrier not listed gives "Other".
        /// </summary>
        private static string MapVersandDienstleister(VersandDienstleister versandDienstleister)
        {
            switch (versandDienstleister)
            {
                case VersandDienstleister.Dhl:
                case VersandDienstleister.Hermes:
                case VersandDienstleister.Dpd:
                case VersandDienstleister.Tnt:
                case VersandDienstleister.Ups:
                case VersandDienstleister.Post_CH:
                    return versandDienstleister.ToString().ToUpper();
                case VersandDienstleister.Fedex:
                case VersandDienstleister.Spediteur:
                case VersandDienstleister.Yodel:
                case VersandDienstleister.StarTrack_Express:
                case VersandDienstleister.Couriers_please:
                case VersandDienstleister.StarTrack:
                case VersandDienstleister.ToNeT:
                case VersandDienstleister.Selektierte_Post:
                case VersandDienstleister.Post_DE:
                case VersandDienstleister.An_der_Haustuer:
                case VersandDienstleister.Nachnahme:
                case VersandDienstleister.Post_NL:
                    return versandDienstleister.ToString();
                case VersandDienstleister.OPDieFrachtexperten:
                    return versandDienstleister.ToString().ToLower();
                case VersandDienstleister.DeutschePost_DHL:
                    return "Deutsche Post";
                case VersandDienstleister.TransofluxDE:
                    return "trans-o-flex";
                case VersandDienstleister.KuehneNagel:
                    return "Kuehne & Nagel";
                case VersandDienstleister.Spedition_Guettler:
                    return "Spedition Guettler";
                case VersandDienstleister.Other_Hauler:
                    return "Other Hauler";
                case VersandDienstleister.Ids:
                    return "IDS Logistik";
                case VersandDienstleister.PostItaliane:
                    return "Post Italiane";
                case VersandDienstleister.Trans_FM:
                    return "Trans FM";
                default:
                    return "Other";
            }
        }

        /// <summary>
        /// Fetches the order's units and cancels each one with an empty PATCH. An error whose
        /// message contains "already" counts as success, both for the order fetch and for each
        /// unit. onSuccess runs only when no error was reported.
        /// </summary>
        public override void SetStorno(Storno storno, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            try
            {
                var success = true;

                Handle(CreateRequest("orders/id").WithPathParameter("id", storno.Bestellung.ShopId).WithQueryParameter("embedded", "seller_units").Get<HitmeisterBestellung>(), error =>
                {
                    success = false;
                    onError(error);
                }, order =>
                {
                    foreach (var unit in order.SellerUnits)
                        try
                        {
                            // The two-argument Handle overload is used, so a successful cancel
                            // does nothing and only failures reach this callback.
                            Handle(CreateRequest("order-units/id/cancel").WithPathParameter("id", unit.OrderUnitId).Patch(new { }), error =>
                            {
                                if (error != null && error.Any(e => e.Message != null && e.Message.ToLower().Contains("already")))
                                {
                                    //ALREADY_CANCELLED ==== SUCCESS!
                                }
                                else
                                {
                                    success = false;
                                    onError(error);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            success = false;
                            onError(new ItemError(-1, ex.Message, false).ToList());
                        }
                }, errorToHandle =>
                {
                    // If the order fetch fails with an "already" message, that error is absorbed,
                    // success stays true and onSuccess runs without any unit being cancelled.
                    if (errorToHandle == null || errorToHandle.Message.HasContent() == false) return false;
                    if (errorToHandle.Message.ToLower().Contains("already"))
                    {
                        return true;
                    }
                    return false;
                });

                if (success)
                {
                    onSuccess(null);
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Could not process order for SetStorno", Shop);
                Log.Warning(ex, Shop);
            }
        }

        /// <summary>
        /// Only a 404 from AddArtikel or SetArtikel gets a specific error, EanNotValid. Every other
        /// method and code gives a generic error carrying the code and message.
        /// </summary>
        public override ItemError MapError(string method, string message, int code, object param1, object param2)
        {
            switch (method)
            {
                case "AddArtikel":
                case "SetArtikel":
                    switch (code)
                    {
                        case 404:
                            return ItemError.Artikel.Allgemeines.EanNotValid;
                    }
                    break;

                case "SetVersendet":
                    break;

                case "SetStorno":
                    break;
            }

            return new ItemError(code, message, false);
        }

        /// <summary>
        /// Returning false tells the caller the error could not be resolved. Code 11002 retries the
        /// article number in its FixArtikelnummer form and then as the WawiId, and gives up if both
        /// already exist. A missing shipping group switches the article's group to CUSTOMSTRING.
        /// </summary>
        public override bool HandleError(Artikel artikel, long errorCode)
        {
            if (errorCode == 11002)
            {
                FixArtikelnummer(artikel);
                if (UArtikel.ArtNrExists(unicorn, Shop, artikel))
                {
                    artikel.ArtikelNummer = artikel.WawiId.ToString();
                    if (UArtikel.ArtNrExists(unicorn, Shop, artikel))
                    {
                        return false;
                    }
                }
            }

            if (errorCode == ItemError.Artikel.Allgemeines.ShippingGroupNotFound.Code)
            {
                // Lookup order: the function attribute "versandgruppe", then
                // "versandkostengruppe", then the shipping-class mapping for the article's
                // VersandKlasse, and finally an empty string.
                var versandForArtikel = artikel.FunktionsAttribute.Get("versandgruppe", artikel.FunktionsAttribute.Get("versandkostengruppe", rd.VersandKlassenMapping.GetWithFallback(artikel.VersandKlasse, string.Empty)));
                if (versandForArtikel.Equals("CUSTOMSTRING") == false)
                {
                    try
                    {
                        var keyList = new List<long>();
                        // Every shipping class mapped to the failing group is redirected. Example:
                        // mapping {3:"Paket", 5:"Paket", 7:"Sperrgut"} with group "Paket" sets
                        // keys 3 and 5 to CUSTOMSTRING and leaves 7 as it is.
                        foreach (var mapping in rd.VersandKlassenMapping)
                        {
                            if (mapping.Value.Equals(versandForArtikel))
                            {
                                keyList.Add(mapping.Key);
                            }
                        }

                        if (keyList.Count > 0)
                        {
                            foreach (var key in keyList)
                            {
                                if (rd.VersandKlassenMapping.ContainsKey(key))
                                {
                                    rd.VersandKlassenMapping[key] = "CUSTOMSTRING";
                                }
                            }
                            // The changed mapping is saved under the marketplace rather than the
                            // single shop.
                            SettingsConnector.SaveSettings(unicorn, "HitmeisterConnector", Marketplaces.Hitmeister, rd);    
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }
                    
                    try
                    {
                        // If adding the attribute throws, the method returns false, although the
                        // mapping change above has already been saved.
                        artikel.FunktionsAttribute.Add("versandgruppe", "CUSTOMSTRING");
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool HandleError(VakoArtikel vako, long errorCode)
        {
            // Variant errors are always reported as handled, with no action taken.
            return true;
        }

        /// <summary>
        /// Builds a request against the marketplace API base plus endpoint and attaches an
        /// authenticator that signs the request when it is sent. The signature is a lower-case hex
        /// HMAC-SHA256, keyed with secretKey, over method, url, body and Unix time in seconds,
        /// joined by newlines. It is sent with the client key and timestamp in the HM- headers.
        /// </summary>
        private ApiRequest CreateRequest(string endpoint)
        {
            return new ApiRequest($"https://www.real.de/api/v1/" + endpoint, "application/x-www-form-urlencoded").WithContentType("application/json").WithAuthenticator((request, url, method, body) =>
             {
                 // Unix seconds are taken from UTC time, so the local time zone does not affect
                 // the timestamp.
                 var timespan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
                 var time = Convert.ToInt64(timespan.TotalSeconds).ToString();

                 var hMacSha256 = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey));
                 // For a GET with an empty body, the signed text is the method, the url, an empty
                 // line and the timestamp.
                 var input = new[] { method, url, body, time }.Implode("\n");
                 var hashmessage = hMacSha256.ComputeHash(Encoding.UTF8.GetBytes(input));

                 request.Header["HM-Client"] = clientKey;
                 request.Header["HM-Timestamp"] = time;
                 request.Header["HM-Signature"] = hashmessage.ToHexString().ToLower();
             });
        }

        /// <summary>
        /// Checks the status only, reporting errors nowhere; callers use the boolean result.
        /// </summary>
        private static bool Handle(ApiRequest.ApiResponse response)
        {
            return Handle(response, errors => { });
        }

        private static bool Handle(ApiRequest.ApiResponse response, Action<List<ItemError>> onError)
        {
            return Handle(response, onError, () => { });
        }

        private static bool Handle(ApiRequest.ApiResponse response, Action<List<ItemError>> onError, Action success)
        {
            return Handle(response, onError, success, e => false);
        }

        /// <summary>
        /// On 2xx, runs success and returns true. Otherwise it reads the body's message,
        /// lower-cased, falling back to the status message and then "Unknown", and maps known
        /// phrases to specific errors. If handle returns true the error is absorbed; if not, it
        /// goes to onError and false is returned.
        /// </summary>
        private static bool Handle(ApiRequest.ApiResponse response, Action<List<ItemError>> onError, Action success, Func<ItemError, bool> handle)
        {
            if (response.StatusCode >= 200 && response.StatusCode < 300)
            {
                success();
            }
            else
            {
                // Lower-casing the message means every phrase check below is written and matched
                // in lower case.
                var message = response.Body.TryMap(Unwrap).TryMap(b => b.ToLower()).GetOrDefault(response.StatusMessage.GetOrDefault("Unknown"));
                var error = message.Contains("blacklisted") ? ItemError.Artikel.Allgemeines.ArticleIsBlacklisted : new ItemError(response.StatusCode, message, false);
                // The checks run in order and each can overwrite the one before. A message
                // containing both "resource not found" and "shipping" ends up as
                // ShippingGroupNotFound. "sent_and_autopaid" also contains "current status is
                // sent", so both lead to OrderAlreadySent.
                if (error.Message.Contains("current status is received"))
                {
                    error = ItemError.Bestellungen.OrderAlreadySent;
                }
                if (error.Message.Contains("current status is sent_and_autopaid"))
                {
                    error = ItemError.Bestellungen.OrderAlreadySent;
                }
                if (error.Message.Contains("current status is sent"))
                {
                    error = ItemError.Bestellungen.OrderAlreadySent;
                }
                if (error.Message.Contains("current status is cancelled"))
                {
                    error = ItemError.Bestellungen.OrderAlreadyCancelled;
                }
                if (error.Message.Contains("tracking_number is not valid"))
                {
                    error = ItemError.Bestellungen.TrackingInvalid;
                }
                if (error.Message.Contains("resource not found"))
                {
                    error = ItemError.Artikel.Allgemeines.ArticleNotFound;
                }
                if (error.Message.Contains("shipping"))
                {
                    error = ItemError.Artikel.Allgemeines.ShippingGroupNotFound;
                }
                if (!handle(error))
                {
                    onError(error.ToList());
                    return false;
                }
            }
            return true;
        }

        private static void Handle<T>(ApiRequest.ApiResponse<T> response, Action<List<ItemError>> onError, Action<T> success)
        {
            Handle(response, onError, success, e => false);
        }

        /// <summary>
        /// Typed variant: on 2xx it passes the entity to success, or reports "No entity" when none
        /// was parsed, but still returns true. Error messages here are not mapped to specific
        /// errors, unlike the untyped overload.
        /// </summary>
        private static bool Handle<T>(ApiRequest.ApiResponse<T> response, Action<List<ItemError>> onError, Action<T> success, Func<ItemError, bool> handle)
        {
            if (response.StatusCode >= 200 && response.StatusCode < 300)
            {
                response.Entity.Apply(success).Handle(() =>
                {
                    onError(new ItemError(response.StatusCode, "No entity", false).ToList());
                });
            }
            else
            {
                var message = response.Body.TryMap(Unwrap).TryMap(b => b.ToLower());
                var error = new ItemError(response.StatusCode, message.GetOrDefault(response.StatusMessage.GetOrDefault("Unknown")), false);
                if (!handle(error))
                {
                    onError(error.ToList());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the Message property of an error body shaped like MessageWrapper.
        /// </summary>
        private static string Unwrap(string json)
        {
            return JsonConvert.DeserializeObject<MessageWrapper>(json).Message;
        }

        /// <summary>
        /// Sets csvLimitReached when the import answer mentions a daily quota; other answers leave
        /// it unchanged.
        /// </summary>
        private void CheckUploadResponse(string message)
        {
            if (message.HasContent() && message.ToLower().Contains("daily quota"))
            {
                Log.Warning("real reached daily csv upload limit!", Shop);
                csvLimitReached = true;
            }
        }

        /// <summary>
        /// Uploads the CSV to media storage and then registers its URL as a PRODUCT_FEED import. A
        /// CSV with one line or less (at most a header) is reported as success without upload. With
        /// NoCsvListing set, it only logs and calls neither callback.
        /// </summary>
        public void UploadEan(string csv, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            if (csv.CountLines() <= 1)
            {
                onSuccess("not needet, because empty csv!");
                Log.Info("real CSV upload not needet, because empty csv");
                return;
            }

            Log.Info("now upload csv file to storage for real ...");

            if (hitmeisterSettings.NoCsvListing == false)
            {
                // The CSV is uploaded as UTF-8 bytes, and the upload task runs through its
                // OnCreate call. The import request is made only inside the upload's success
                // callback.
                new MediaUploadTask(new MediaFile(MediaFileType.CSV, System.Text.Encoding.UTF8.GetBytes(csv)), licenceKey, url =>
                {
                    Log.Info("csv file successfully uploadet to storage, now post link to real " + url);
                    var data = new
                    {
                        url = url,
                        type = "PRODUCT_FEED"
                    };
                    try
                    {
                        // The import answer is checked for the quota message before deciding which
                        // callback to use.
                        CreateRequest("import-files").Post(data).Entity.Apply(CheckUploadResponse);
                        if (csvLimitReached)
                        {
                            onError(ItemError.Sonstiges.Kommunikation.DailyCSVLimitReached.ToList());
                        }
                        else
                        {
                            Log.Info("posted link successfully to real");
                            onSuccess(url);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Exception sending product_feed (csv) to real", Shop);
                        Log.Warning("Url: {0}", url, Shop);
                        Log.Warning(ex, Shop);
                        onError(new ItemError(ex.Message, true).ToList());
                    }
                }, e => { onError(new ItemError(e.Message, true).ToList()); }).OnCreate();
            }
            else
            {
                Log.Info("No real CSV Listing is activated!");
            }
        }

        /// <summary>
        /// Categories are not sent to the marketplace. Adding one reports its WawiId as the shop
        /// id, and set and delete report success straight away.
        /// </summary>
        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            onSuccess(kategorie.WawiId.ToString());
        }

        public override void SetKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            onSuccess(null);
        }

        public override void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            onSuccess(null);
        }

        /// <summary>
        /// Rejects null settings or null access data, then checks the client and secret key with a
        /// live request.
        /// </summary>
        public override bool ValidateCredentials(ShopSettings shopSettings)
        {
            if (shopSettings == null) { return false; }
            var access = shopSettings.Access.To<HitmeisterAccess>();
            if (access == null) { return false; }

            dynamic result = ValidateCredentials(access.ClientKey, access.SecretKey);

            if (result == false) { return false; }

            return true;
        }

        /// <summary>
        /// Stores both parameters as clientKey and secretKey as a side effect, so every later
        /// request is signed with them, whatever the result. A test query for the last day's orders
        /// decides validity.
        /// </summary>
        public override bool ValidateCredentials(dynamic param1, dynamic param2 = null, dynamic param3 = null, dynamic param4 = null)
        {

            if (TextUtils.HasContent(param1) == false || TextUtils.HasContent(param2) == false)
            {
                Log.Warning("param1 and/or param2 was null or empty", Shop);
                return false;
            }
            clientKey = param1.ToString();
            secretKey = param2.ToString();
            Log.ReleaseVerbose("Check clientKey: " + clientKey);
            // Only whether a secret is present is logged; its value is masked.
            Log.ReleaseVerbose("Check secretKey: " + (secretKey.HasContent() ? "***" : string.Empty));

            var result = true;
            try
            {
                var url = CreateRequest("orders/seller")
                    .WithQueryParameter("offset", 0)
                    .WithQueryParameter("ts_created:from", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
                var queryResponse = url.Get<List<HitmeisterBestellungQuery>>(true);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Warning(ex, Shop);
                // Only an UnauthorizedAccessException whose message does not mention "date" marks
                // the keys invalid. Any other exception is logged and the result stays true.
                if (ex.Message.HasContent() == false || ex.Message.ToLower().Contains("date") == false)
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            return result;
        }

        public override List<ArtikelBaseFields> AssertBase()
        {
            // The EAN is the only base field the base connector has to check for this marketplace.
            return new List<ArtikelBaseFields> { ArtikelBaseFields.Ean };
        }

        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>();
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>();
        }

        /// <summary>
        /// The shop's shipping-group names from the API. If reading them throws, the list is just
        /// CUSTOMSTRING, the same value HandleError assigns when a group is not found.
        /// </summary>
        public override List<string> VersandKlassen
        {
            get
            {
                try
                {
                    var list = GetVersandklassen();
                    if(list == null)
                    {
                        list = new List<string>();
                        list.Add("CUSTOMSTRING");
                    }
                    return list;
                }
                catch
                {
                    return new List<string> { "CUSTOMSTRING" };
                }
            }
        }

    }

}
