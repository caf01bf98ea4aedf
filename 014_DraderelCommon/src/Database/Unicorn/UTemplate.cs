/*
 * Maps tTemplate, the templates stored per shop, and turns its rows into Template objects.
 * GetTemplate returns a shop's active template and caches the result per shop id in a static
 * dictionary shared by all threads. GetTemplates lists every template of a shop without caching.
 * Save and Delete build a row from a Template and hand it to the connector.
 */
#pragma warning disable 1591
namespace Draderel.Common.Database.Unicorn
{
    using System.Collections.Generic;

    using Exchange;

    public sealed class UTemplate : UnicornTable
    {
        /// <summary>
        /// Keyed by shop id and guarded by locking on the dictionary itself. Nothing here removes
        /// entries, so after a shop is cached, Save and Delete do not change what GetTemplate
        /// returns for it.
        /// </summary>
        private static readonly Dictionary<long, Template> templateCache = new Dictionary<long, Template>();

        public static Template GetTemplate(DatabaseConnector unicorn, UShop shop)
        {
            // A null shop skips both cache and query and gets an inactive template, which is not
            // cached.
            if (shop != null)
            {
                lock (templateCache)
                {
                    if (templateCache.ContainsKey(shop.Id))
                    {
                        return templateCache[shop.Id];
                    }
                }
            }


            // The result when no active row exists; it is cached too, so a shop without an active
            // template is not queried again.
            var template = new Template { Active = false };
            try
            {
                UTemplate uTemplate = null;
                if (shop != null)
                {
                    uTemplate = unicorn.Select<UTemplate>().Where(Columns.ShopId, shop.Id).Where(Columns.Active, true).ExecuteFirst();
                }
                if (uTemplate != null)
                { 
                    template.Allowed = true;
                    template.Active = uTemplate.Active;
                    template.Id = (int)uTemplate.Id;
                    template.Name = uTemplate.TemplateName;
                    template.Code = uTemplate.TemplateCode;
                    template.TemplateVars = UTemplateVars.Load(unicorn, shop);
                    // Only the template from GetTemplate gets a Body; GetTemplates leaves it
                    // unset.
                    template.Body = template.GetBody();
                }
            }
            catch (System.Exception ex)
            {
                Logging.Log.Warning(ex);
                // A failed load is not cached, so the next call tries again.
                return new Template { Active = false };
            }

            if (shop != null)
            {
                lock (templateCache)
                {
                    // Another thread may have added this shop in the meantime. Its entry is kept,
                    // and this call returns its own instance.
                    if (!templateCache.ContainsKey(shop.Id))
                    {
                        templateCache.Add(shop.Id, template);
                    }
                }
            }
            return template;
        }

        public static List<Template> GetTemplates(DatabaseConnector unicorn, UShop shop)
        {
            List<Template> templates = new List<Template>();
            List<UTemplate> uTemplates = unicorn.Select<UTemplate>().Where(Columns.ShopId, shop.Id).Execute();
            foreach (UTemplate uTemplate in uTemplates)
            {
                var template = new Template
                {
                    Allowed = true,
                    Active = uTemplate.Active,
                    Id = (int)uTemplate.Id,
                    Name = uTemplate.TemplateName,
                    Code = uTemplate.TemplateCode,
                    TemplateVars = UTemplateVars.Load(unicorn, shop)
                };
                templates.Add(template);
            }
            return templates;
        }

        public static void Save(DatabaseConnector unicorn, UShop shop, Template template)
        {
            var uTemplate = new UTemplate(shop, template);
            unicorn.Save(uTemplate);
        }

        public static void Delete(DatabaseConnector unicorn, UShop shop, Template template)
        {
            var uTemplate = new UTemplate(shop, template);
            unicorn.Delete(uTemplate).Execute();
        }

        public enum Columns
        {
            ID,

            ShopId,

            Active,

            TemplateName,

            TemplateCode
        }

        public UTemplate() : base(typeof(Columns))
        {
        }

        public UTemplate(UShop shop, Template template) : base(typeof(Columns))
        {
            this.Id = template.Id;
            // Convert.ToInt32 throws OverflowException for an id outside the int range.
            this.ShopId = System.Convert.ToInt32(shop.Id);
            this.Active = template.Active;
            this.TemplateName = template.Name;
            this.TemplateCode = template.Code;
        }

        public override string TableName
        {
            get
            {
                return "tTemplate";
            }
        }

        private int ShopId
        {
            set
            {
                this[(int)Columns.ShopId] = value;
            }
        }

        private bool Active
        {
            get
            {
                // A null or non-bool value reads as false.
                return this[(int)Columns.Active] as bool? ?? false;
            }
            set
            {
                this[(int)Columns.Active] = value;
            }
        }

        private string TemplateName
        {
            get
            {
                return (string)this[(int)Columns.TemplateName];
            }
            set
            {
                this[(int)Columns.TemplateName] = value;
            }
        }

        private string TemplateCode
        {
            get
            {
                return (string)this[(int)Columns.TemplateCode];
            }

            set
            {
                this[(int)Columns.TemplateCode] = value;
            }
        }

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.ShopId, "kShopId");
            this.RegisterColumn((int)Columns.Active, "bActive");
            this.RegisterColumn((int)Columns.TemplateName, "cTemplateName");
            this.RegisterColumn((int)Columns.TemplateCode, "cTemplateCode");
        }
    }
}
