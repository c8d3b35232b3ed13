// The store products' id suffixes that the shop's code and offers name (the product id is the prefix plus the suffix).
public enum suffix
{
    welcome_offer,
    small_hc, medium_hc, large_hc, huge_hc, collosal_hc,
    wel_off_3, ext_off_2, ext_off_3, ext_off_4, ext_off_5,
    spe_off_s, spe_off_m, spe_off_l, spe_off_xl, spe_off_xxl, spe_off_xxxl,
    weapons_offer
}
