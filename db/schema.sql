-- FrameSDK's user database, fitted to the SQL in src/Services/PGUserService.cs.
create extension if not exists pgcrypto;

create table "systemInfo"("systemNo" varchar primary key, "systemName" varchar not null);
create table company("companyNo" varchar primary key, "companyName" varchar not null, "fullName" varchar);
create table department("companyNo" varchar references company, "companyName" varchar, "deptNo" varchar,
    "deptName" varchar not null, primary key ("companyNo", "deptNo"));
-- password holds crypt(password, gen_salt('bf')).
create table users("userNo" varchar primary key, "userName" varchar not null, password varchar not null,
    language varchar not null default 'en', "jobNo" varchar, "lastIp" varchar);
create table "userRole"("userNo" varchar references users, "systemNo" varchar references "systemInfo",
    "roleName" varchar not null, primary key ("userNo", "systemNo"));
create table "userThemes"("userNo" varchar references users, "systemNo" varchar references "systemInfo",
    themes jsonb not null, primary key ("userNo", "systemNo"));

-- rs: 1 on a match, else 401 with every other value null; ip is kept as the last login ip.
create procedure public.user_login(sno varchar, ldata jsonb, ip varchar, INOUT uno varchar, INOUT uname varchar,
    INOUT lan varchar, INOUT rname varchar, INOUT rs integer, INOUT rd json)
language plpgsql as $$
begin
    update users u set "lastIp" = ip
    where u."userNo" = ldata->>'userNo' and u.password = crypt(ldata->>'password', u.password)
    returning u."userNo", u."userName", u.language into uno, uname, lan;
    select "roleName" into rname from "userRole" where "userNo" = uno and "systemNo" = sno;
    select themes into rd from "userThemes" where "userNo" = uno and "systemNo" = sno;
    rs := case when uno is null then 401 else 1 end;
end $$;

-- The two last arguments change nothing in this form.
create function public.get_user_login(sno varchar, uno varchar, smallint, boolean) returns json
language sql stable as $$
    select json_build_object('userNo', u."userNo", 'userName', u."userName", 'language', u.language,
        'roleName', r."roleName", 'themes', t.themes)
    from users u
    left join "userRole" r on r."userNo" = u."userNo" and r."systemNo" = sno
    left join "userThemes" t on t."userNo" = u."userNo" and t."systemNo" = sno
    where u."userNo" = uno
$$;

create procedure public.save_user_themes(uno varchar, sno varchar, sdata jsonb, INOUT rs integer)
language sql as $$
    insert into "userThemes" values (uno, sno, sdata)
    on conflict ("userNo", "systemNo") do update set themes = excluded.themes;
    select 1;
$$;

-- Menus of a system and the rights each offers; a role's rights on a menu; the actions that need a
-- right; page settings per user, system and menu.
create table menu("systemNo" varchar references "systemInfo", "menuName" varchar, rights text[] not null,
    primary key ("systemNo", "menuName"));
create table "roleRights"("systemNo" varchar, "roleName" varchar, "menuName" varchar, rights text[] not null,
    primary key ("systemNo", "roleName", "menuName"), foreign key ("systemNo", "menuName") references menu);
create table "permissAction"("systemNo" varchar, "controllerName" varchar, "actionName" varchar,
    "menuName" varchar not null, "rightName" varchar not null,
    primary key ("systemNo", "controllerName", "actionName"), foreign key ("systemNo", "menuName") references menu);
create table "pageSetting"("userNo" varchar references users, "systemNo" varchar, "menuName" varchar,
    setting jsonb not null, primary key ("userNo", "systemNo", "menuName"));

-- One row where the menu is one of the system's: the user's rights on it and saved setting.
create function public.i_page_rights(app_no varchar, user_no varchar, menu_name varchar)
returns table(rights text[], setting jsonb)
language sql stable as $$
    select rr.rights, s.setting
    from menu m
    left join "userRole" r on r."userNo" = user_no and r."systemNo" = m."systemNo"
    left join "roleRights" rr on rr."systemNo" = m."systemNo" and rr."roleName" = r."roleName" and rr."menuName" = m."menuName"
    left join "pageSetting" s on s."userNo" = user_no and s."systemNo" = m."systemNo" and s."menuName" = m."menuName"
    where m."systemNo" = app_no and m."menuName" = menu_name
$$;

create function public.get_user_page_rights(app_no varchar, user_no varchar, menu_name varchar) returns json
language sql stable as $$
    select coalesce((select array_to_json(rights) from public.i_page_rights(app_no, user_no, menu_name)), '[]')
$$;

-- A null st clears the setting.
create procedure public.s_page_setting(uno varchar, sno varchar, nname varchar, st jsonb)
language sql as $$
    delete from "pageSetting" where "userNo" = uno and "systemNo" = sno and "menuName" = nname;
    insert into "pageSetting" select uno, sno, nname, st where st is not null;
$$;

create function public.check_user_permission(sno varchar, uno varchar, cname varchar, aname varchar) returns integer
language sql stable as $$
    select exists(select from "permissAction" a
        join "userRole" r on r."userNo" = uno and r."systemNo" = a."systemNo"
        join "roleRights" rr on rr."systemNo" = a."systemNo" and rr."roleName" = r."roleName" and rr."menuName" = a."menuName"
        where a."systemNo" = sno and a."controllerName" = cname and a."actionName" = aname and a."rightName" = any(rr.rights))::integer
$$;

create function public.get_pages_rights(sno varchar, rno varchar, page varchar) returns text[]
language sql stable as $$
    select rights from "roleRights" where "systemNo" = sno and "roleName" = rno and "menuName" = page
$$;

create function public.get_permiss_actions(sno varchar) returns json
language sql stable as $$
    select json_object_agg(c, a) from (select "controllerName" c, json_agg("actionName") a
        from "permissAction" where "systemNo" = sno group by 1) x
$$;

create function public.g_menu_rights(sno varchar) returns json
language sql stable as $$
    select coalesce(json_agg(x order by "menuName"), '[]') from (select "menuName", rights from menu where "systemNo" = sno) x
$$;

-- Replaces the roles of the users given: 1, or 404 with nothing saved where there are none.
create function public.set_roles(unos varchar[], roles jsonb) returns smallint
language sql as $$
    delete from "userRole" where "userNo" = any(unos);
    insert into "userRole" select u, r->>'systemNo', r->>'roleName' from unnest(unos) u, jsonb_array_elements(roles) r;
    select case when cardinality(unos) > 0 then 1 else 404 end::smallint;
$$;

create procedure public.save_user_roles(sdata jsonb, INOUT rs smallint)
language sql as $$
    select public.set_roles(array(select "userNo" from users where "userNo" = sdata->>'userNo'), sdata->'roles');
$$;

create procedure public.save_job_roles(sdata jsonb, INOUT rs smallint)
language sql as $$
    select public.set_roles(array(select "userNo" from users where "jobNo" = sdata->>'jobNo'), sdata->'roles');
$$;
